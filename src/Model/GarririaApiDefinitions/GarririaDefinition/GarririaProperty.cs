/*
 * Holds one property value with its code, label, data type, unit, language and level of detail.
 * LOD_ToStore turns the LOD into its display name for storage, and turns a name back into an LOD
 * by looking it up among those the registered provider offers. Equals compares each field only
 * when it is set on this side.
 */
namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    using System;
    using System.Linq;
    using MVVM;
    using SystemConstants;

    [ConcreteOf(typeof(IGarririaProperty))]
    internal class GarririaProperty : IGarririaProperty, IEquatable<IGarririaProperty>, ICloneable
    {
        public string Code { get; set; }

        public string Label { get; set; }

        public string Value { get; set; }

        public string DataType { get; set; }

        public string Unit { get; set; }

        public string Lang { get; set; }

        public ILOD LOD { get; set; }

        /// <summary>
        /// Round trip through the display name: the getter yields null when no LOD is set, and the
        /// setter maps a stored name back to an LOD object.
        /// </summary>
        internal string LOD_ToStore
        {
            get { return this.LOD?.DisplayName; }
            set
            {
                // Null, empty or whitespace-only names, such as "  ", clear the LOD instead of
                // looking it up.
                if (string.IsNullOrWhiteSpace(value))
                {
                    this.LOD = null;
                    return;
                }
                // Matching is exact and case-sensitive on DisplayName and takes the first hit; a
                // name that no available LOD carries leaves LOD null.
                LOD = ServiceLocator.Instance.GetInstance<ILodProvider>().GetAvailableLODs().FirstOrDefault(X => string.Equals(X.DisplayName, value));
            }
        }
        
        public override bool Equals(object obj)
        {
            return this.Equals(obj as IGarririaProperty);
        }
        
        /// <summary>
        /// Every field is skipped when null here, so a property with only Code set equals any
        /// property that has the same Code.
        /// </summary>
        public bool Equals(IGarririaProperty other)
        {
            if (other == null)
            {
                return false;
            }
            
            if (this.Code != null && this.Code.Equals(other.Code) == false)
            {
                return false;
            }
            
            if (this.Label != null && this.Label.Equals(other.Label) == false)
            {
                return false;
            }
            
            if (this.Value != null && this.Value.Equals(other.Value) == false)
            {
                return false;
            }
            
            if (this.DataType != null && this.DataType.Equals(other.DataType) == false)
            {
                return false;
            }
            
            if (this.Unit != null && this.Unit.Equals(other.Unit) == false)
            {
                return false;
            }
            
            if (this.Lang != null && this.Lang.Equals(other.Lang) == false)
            {
                return false;
            }

            if (this.LOD != null && this.LOD.Equals(other.LOD) == false)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Shallow copy: the strings are immutable, and the LOD object is shared with the source.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
