/*
 * Turns the parsed JSON of a system into model objects created through IConcreteFactory from
 * ServiceLocator. VisitSystem takes the root object's first property value as the system and reads
 * its ID, TimeStamp and three Attributes sections. It then reads each LinkedProducts entry through
 * VisitSubSystem, which reads the same fields from a product's first child. Property sets go
 * through VisitPropertySets, and the general and composition sections go through VisitAttributes.
 * Both are lazy iterators that map each attribute's fields by name, ignoring case, and both are
 * turned into lists as soon as they are assigned.
 */
using System.Collections.Generic;
using System.Linq;

using Garriria.RevitPlugin.MVVM;

using Newtonsoft.Json.Linq;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
	/// <summary>
	/// Json file 4Fling concern
	/// </summary>
	internal static class FourFlyingJsonVisitor
	{
		public static ISystem4FL VisitSystem(this JToken node)
		{
			if (node.Type != JTokenType.Object) return null;
			if (!node.HasValues) return null;

			// For {"X": {...}}, this is the {...} object; any further top-level properties are
			// ignored.
			JToken systemNode = node.Values().First();
			ISystem4FL system = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<ISystem4FL>();

			// ID, TimeStamp and the three Attributes sections are indexed without null checks, so
			// the system node is expected to carry all of them.
			system.Id = systemNode["ID"].ToString();

			system.TimeStamp = systemNode["TimeStamp"].ToObject<System.DateTime>();

			// ToList runs the lazy iterator at once, so the whole section is read and built here
			// rather than when the list is first used.
			system.PropertySets = systemNode["Attributes"]["propertyset"].VisitPropertySets().ToList();
			system.GeneralAttributes = systemNode["Attributes"]["general"].VisitAttributes().ToList();
			system.CompositionAttributes = systemNode["Attributes"]["composition"].VisitAttributes().ToList();

			List<IMaterial4FL> subSystems = new List<IMaterial4FL>();
			// LinkedProducts is optional; when it is absent, SubSystemsMaterials is still set, to
			// an empty list.
			if (systemNode["LinkedProducts"] != null)
			{
				systemNode["LinkedProducts"].AsEnumerable().ToList().ForEach(next =>
				{
					// An entry with no children gives null from VisitSubSystem, and that null is
					// still added to the list.
					IMaterial4FL material = next.VisitSubSystem();
					subSystems.Add(material);
				});
			}
			system.SubSystemsMaterials = subSystems;
			return system;
		}

		public static IMaterial4FL VisitSubSystem(this JToken node)
		{
			if (!node.HasValues) return null;
			// Only the first child token of the entry is read as the material; any later children
			// are skipped.
			JToken materialNode = node.First();
			IMaterial4FL material = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IMaterial4FL>();

			material.Id = materialNode["ID"].ToString();

			material.TimeStamp = materialNode["TimeStamp"].ToObject<System.DateTime>();

			material.PropertySets = materialNode["Attributes"]["propertyset"].VisitPropertySets().ToList();
			material.GeneralAttributes = materialNode["Attributes"]["general"].VisitAttributes().ToList();
			material.CompositionAttributes = materialNode["Attributes"]["composition"].VisitAttributes().ToList();

			return material;
		}

		/// <summary>
		/// Walks sibling tokens from the first property set onwards; each property's name becomes
		/// the set name and its attributes are two levels down, under a single wrapper. An empty
		/// section or set gives no sets or attributes.
		/// </summary>
		private static IEnumerable<IFourFlyingPropertyset> VisitPropertySets(this JToken node)
		{
			JToken setname = node.First;
			while (setname != null)
			{
				IFourFlyingPropertyset propertySet = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IFourFlyingPropertyset>();

				propertySet.Attributes = new List<IAttribute4FL>();
				// The as-cast gives null for anything that is not a property, so each child of the
				// propertyset section must be a named property.
				propertySet.Name = (setname as JProperty).Name;
				// First() gives the property's value, First the first attribute entry inside it (null
				// when there is none).
				var attr = setname.First().First;

				while (attr != null)
				{
					// For {"SetA": {"a1": {"ID": "7", ...}}}, setname is SetA, attr is the
					// property a1, and this gives {"ID": "7", ...}, the object whose fields are
					// read below.
					var attributeObject = attr.First() as JObject;
					var properties = attributeObject.Properties();

					IAttribute4FL attrObj = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IAttribute4FL>();
					// Names match regardless of case, a missing field leaves null, and when two
					// fields differ only in case, the first one wins.
					attrObj.DataType = properties.Where(X => string.Equals(X.Name, "DataType", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
					attrObj.Id = properties.Where(X => string.Equals(X.Name, "ID", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
					attrObj.Lod = properties.Where(X => string.Equals(X.Name, "LOD", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
					attrObj.Unit = properties.Where(X => string.Equals(X.Name, "Unit", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();

					// When there is no Name field, this sequence is empty, so all three language
					// entries of Name stay null.
					var names = properties.Where(X => string.Equals(X.Name, "Name", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value as JObject).Properties();

					attrObj.Name = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IValue4FL>();
					attrObj.Name.nl_NL = names.Where(X => string.Equals(X.Name, "nl_NL", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
					attrObj.Name.fr_FR = names.Where(X => string.Equals(X.Name, "fr_FR", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
					attrObj.Name.en_US = names.Where(X => string.Equals(X.Name, "en_US", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();

					var values = properties.Where(X => string.Equals(X.Name, "Value", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value as JObject).Properties();

					attrObj.Value = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IValue4FL>();
					attrObj.Value.nl_NL = values.Where(X => string.Equals(X.Name, "nl_NL", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
					attrObj.Value.fr_FR = values.Where(X => string.Equals(X.Name, "fr_FR", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
					attrObj.Value.en_US = values.Where(X => string.Equals(X.Name, "en_US", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();

					// Value becomes null when all three languages are null, empty or whitespace,
					// so readers must check Value for null; Name is never nulled this way.
					if (string.IsNullOrWhiteSpace(attrObj.Value.en_US)  &&
					    string.IsNullOrWhiteSpace(attrObj.Value.fr_FR)  &&
					    string.IsNullOrWhiteSpace(attrObj.Value.nl_NL) )
					{
						attrObj.Value = null;
                    }

					propertySet.Attributes.Add(attrObj);
					attr = attr.Next;
				}

				// A set is yielded only after all its attributes are collected, and the next
				// sibling is reached only when the caller asks for more.
				yield return propertySet;
				setname = setname.Next;
			}
		}


		/// <summary>
		/// Same field mapping as in property sets, but the attributes sit directly as siblings
		/// under the section, each wrapping its fields in one object. An empty section gives none.
		/// </summary>
		private static IEnumerable<IAttribute4FL> VisitAttributes(this JToken node)
		{
			JToken attributeNode = node.First;

			while (attributeNode != null)
			{
				// For a sibling such as {"a1": {...}}, First() gives the wrapped {...} object
				// holding the fields.
				JObject attributeObject = attributeNode.First() as JObject;
				var properties = attributeObject.Properties();

				IAttribute4FL attrObj = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IAttribute4FL>();
				attrObj.DataType = properties.Where(X => string.Equals(X.Name, "DataType", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
				attrObj.Id = properties.Where(X => string.Equals(X.Name, "ID", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
				attrObj.Lod = properties.Where(X => string.Equals(X.Name, "LOD", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
				attrObj.Unit = properties.Where(X => string.Equals(X.Name, "Unit", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();

				var names = properties.Where(X => string.Equals(X.Name, "Name", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value as JObject).Properties();

				attrObj.Name = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IValue4FL>();
				attrObj.Name.nl_NL = names.Where(X => string.Equals(X.Name, "nl_NL", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
				attrObj.Name.fr_FR = names.Where(X => string.Equals(X.Name, "fr_FR", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
				attrObj.Name.en_US = names.Where(X => string.Equals(X.Name, "en_US", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();

				var values = properties.Where(X => string.Equals(X.Name, "Value", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value as JObject).Properties();

				attrObj.Value = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IValue4FL>();
				attrObj.Value.nl_NL = values.Where(X => string.Equals(X.Name, "nl_NL", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
				attrObj.Value.fr_FR = values.Where(X => string.Equals(X.Name, "fr_FR", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();
				attrObj.Value.en_US = values.Where(X => string.Equals(X.Name, "en_US", System.StringComparison.OrdinalIgnoreCase)).Select(X => X.Value.ToString()).FirstOrDefault();

				// As in VisitPropertySets, an attribute with no non-blank value in any language
				// gets a null Value.
				if (string.IsNullOrWhiteSpace(attrObj.Value.en_US) &&
				    string.IsNullOrWhiteSpace(attrObj.Value.fr_FR) &&
				    string.IsNullOrWhiteSpace(attrObj.Value.nl_NL))
				{
					attrObj.Value = null;
				}

				yield return attrObj;
				// Moving to Next walks the siblings in document order, so attributes come out in
				// the order they appear in the JSON.
				attributeNode = attributeNode.Next;
			}
		}
	}
}
