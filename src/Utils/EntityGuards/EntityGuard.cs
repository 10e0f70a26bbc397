/*
 * Keeps a cached extensible-storage entity of type T1 for each open Revit document; the entity
 * lives on an element of a chosen Revit class. Activating a view starts tracking for that view's
 * document, and closing the document stops it. The guard is registered as an updater on deletions
 * of that class, and when the element carrying the entity is deleted, it moves the stored entity
 * to another element of the class. GetEntity and SetEntity read and write through the two
 * per-document dictionaries, which are always added to and removed from together. Disposing
 * detaches the event handlers and removes the updater.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Garriria.RevitPlugin.Revit;
using Garriria.RevitPlugin.Utils.ExtStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Garriria.RevitPlugin.Utils.EntityGuards
{
    //this class make sure that an extendscablestorage parameter is added on the selected target class.
    public class EntityGuard<T1> : IEntityGuard<T1>, IUpdater, IDisposable
        where T1 : class, new()
    {
        /// <summary>
        /// A null value means the document is tracked but its target element does not carry a T1
        /// entity yet.
        /// </summary>
        private Dictionary<Document, T1> activeEntities = new Dictionary<Document, T1>();

        private Type revitTargetClass;

        private AddInId addinId;

        private Guid schemaGuid;

        private FailureDefinitionId failID;

        /// <summary>
        /// Id of the element that the entity is read from and written to, for each tracked
        /// document.
        /// </summary>
        private Dictionary<Document, ElementId> targetElements = new Dictionary<Document, ElementId>();

        /// <summary>
        /// Unsubscribe actions, run once by Dispose. The list is set to null afterwards, which
        /// marks the guard as disposed.
        /// </summary>
        private List<Action> tearDown = new();

        public EntityGuard(Type revitTargetClass, UIControlledApplication addin)
        {
            // The schema GUID of T1 also serves as the updater's GUID.
            schemaGuid = typeof(T1).GetRevitSchemaGuid();

            this.revitTargetClass = revitTargetClass;
            this.addinId = addin.ActiveAddInId;
            AttachDocumentHandlers(addin);

            // Registered as an optional updater, which is then triggered only when elements of the
            // target class are deleted.
            UpdaterRegistry.RegisterUpdater(this, true);
            ElementClassFilter targetClassFilter = new ElementClassFilter(revitTargetClass);

            UpdaterRegistry.AddTrigger(this.GetUpdaterId(), targetClassFilter, Element.GetChangeTypeElementDeletion());
        }

        private void AttachDocumentHandlers(UIControlledApplication addin)
        {
            addin.ControlledApplication.DocumentClosing += ControlledApplication_DocumentClosing;
            addin.ViewActivated += Addin_ViewActivated;
            tearDown.Add(() => addin.ControlledApplication.DocumentClosing -= ControlledApplication_DocumentClosing);
            tearDown.Add(() => addin.ViewActivated -= Addin_ViewActivated);
        }

        /// <summary>
        /// A document is tracked only after one of its views has been activated. Until then, and
        /// in a document without an element of the target class, GetEntity and SetEntity throw
        /// for it.
        /// </summary>
        private void Addin_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            EnableEntityTracking(e.Document);
        }

        private void ControlledApplication_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            DisableEntityTracking(e.Document);
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs only on the first Dispose(true). tearDown is null after that, so later calls do
            // nothing.
            if (disposing && this.tearDown != null)
            {
                tearDown.ForEach(X => X());
                tearDown.Clear();
                tearDown = null;
                UpdaterRegistry.RemoveAllTriggers(GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater(GetUpdaterId());
            }
        }

        public T1 GetEntity(Document doc)
        {
            if (!activeEntities.ContainsKey(doc))
            {
                throw new Exception("Document is not tracked by entity guard");
            }

            return activeEntities[doc];
        }

        public void SetEntity(T1 entity, Document doc)
        {
            if (!activeEntities.ContainsKey(doc))
            {
                throw new Exception("Document is not tracked by entity guard");
            }

            if (!this.targetElements.ContainsKey(doc)) return;

            if (this.targetElements[doc] != null && this.targetElements[doc] != ElementId.InvalidElementId)
            {
                var element = doc.GetElement(this.targetElements[doc]);
                if (element == null)
                {
                    throw new Exception("Failed to store entity, base object to attach schema not found");
                }

                element.UpdateExtend(entity);
                // If the cache entry was null, this rescans the document. The element now carries
                // the schema, so it is found first and its entity is loaded. The next lines then
                // replace the cache entry with the caller's object.
                EnableEntityTracking(doc);
                if (this.activeEntities.ContainsKey(doc))
                {
                    activeEntities[doc] = entity;
                }
                return;
            }
        }

        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();
            if (doc == null)
            {
                return;
            }
            if (!this.targetElements.ContainsKey(doc))
            {
                return;
            }
            if (this.targetElements[doc] == null || this.targetElements[doc] == ElementId.InvalidElementId)
            {
                //No entity exist in this Document
                return;
            }

            // Only deletion of the tracked element matters; deleting other elements of the class
            // is ignored.
            if (data.GetDeletedElementIds().Contains(this.targetElements[doc]))
            {
                // Read before tracking is reset, because DisableEntityTracking removes the cache
                // entry.
                T1 cachedEntity = this.activeEntities[doc];
                DisableEntityTracking(doc);
                // If no element of the target class is left, the document stays untracked and
                // SetEntity below throws.
                EnableEntityTracking(doc);
                if (cachedEntity != null)
                {
                    // A null cachedEntity means nothing had been stored, so nothing is written.
                    SetEntity(cachedEntity, doc);
                }
            }
        }

        public string GetAdditionalInformation()
        {
            return $"Entity Tracker for {typeof(T1)} on {this.revitTargetClass}";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.DoorsOpeningsWindows;
        }

        /// <summary>
        /// Built anew on each call from the add-in id and T1's schema GUID, so two guards for the
        /// same T1 in one add-in produce the same id.
        /// </summary>
        public UpdaterId GetUpdaterId()
        {
            return new UpdaterId(this.addinId, this.schemaGuid);
        }

        public string GetUpdaterName()
        {
            return $"Entity Tracker for {typeof(T1)} on {this.revitTargetClass}";
        }

        private void EnableEntityTracking(Document document)
        {
            // Returns early only when a non-null entity is cached. A tracked document with a null
            // entry is rescanned on every call, so an entity stored on the element in the meantime
            // is picked up at the next view activation.
            if (targetElements.ContainsKey(document) && activeEntities.ContainsKey(document) && activeEntities[document] != null) return;
            // An element that already carries T1's schema is preferred. Otherwise the first
            // element of the class is used, and it receives the entity on the first SetEntity.
            Element element = new FilteredElementCollector(document)
                              .OfClass(this.revitTargetClass).Where(X => X.GetEntitySchemaGuids().Contains(schemaGuid)).FirstOrDefault();
            if (element == null)
            {
                element = new FilteredElementCollector(document).OfClass(this.revitTargetClass).FirstOrDefault();
                if (element == null)
                {
                    // Nothing to track on: the document stays untracked.
                    return;
                }
            }
            if (!targetElements.ContainsKey(document))
            {
                targetElements.Add(document, element.Id);
            }
            else
            {
                targetElements[document] = element.Id;
            }
            if (!activeEntities.ContainsKey(document))
            {
                activeEntities.Add(document, null);
            }
            // If the chosen element has no entity, the cache entry stays null and no new T1 is
            // created.
            if (element.IsExtended<T1>())
            {
                activeEntities[document] = element.Extend<T1>();
            }
        }

        private void DisableEntityTracking(Document doc)
        {
            if (this.activeEntities.ContainsKey(doc))
            {
                this.activeEntities.Remove(doc);
            }
            if (targetElements.ContainsKey(doc))
            {
                targetElements.Remove(doc);
            }
        }
    }
}
