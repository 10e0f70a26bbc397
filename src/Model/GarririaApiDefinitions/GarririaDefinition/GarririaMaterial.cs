/*
 * Represents a material with an identifier, a name, an integer RGB value, a timestamp and
 * properties. Equals checks the property list one way, then the identifier, name, RGB and
 * timestamp. Clone copies the scalar values and gives the copy its own list of cloned properties.
 */
using System.Linq;
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    using System;
    using System.Collections.Generic;
    
    [ConcreteOf(typeof(IGarririaMaterial))]
    internal class GarririaMaterial : IGarririaMaterial, IEquatable<IGarririaMaterial>, ICloneable
    {
        public string ID { get; set; }

        public string Name { get; set; }
        
        public int RGB { get; set; }

        public List<IGarririaProperty> Properties { get; set; }

        public DateTime TimeStamp { get; set; }
        
        public override bool Equals(object obj)
        {
            return this.Equals(obj as IGarririaMaterial);
        }
        
        public bool Equals(IGarririaMaterial other)
        {
            if (other == null)
            {
                return false;
            }

            // Every property here must have an equal in the other list; a null list on the other
            // side has none.
            if (this.Properties != null 
                && this.Properties.Join(other.Properties ?? Enumerable.Empty<IGarririaProperty>(), a => a, b => b, (a,b) => a).ToList().Count != this.Properties.Count)
            {
                return false;
            }

            // ID and Name take part only when set here; a null ID or Name on this side matches any
            // value on the other.
            if (this.ID != null && this.ID.Equals(other.ID) == false)
            {
                return false;
            }
            
            if (this.Name != null && this.Name.Equals(other.Name) == false)
            {
                return false;
            }
            
            // RGB and TimeStamp are value types and must match exactly; timestamps that differ by
            // a single tick make the materials unequal.
            if (this.RGB.Equals(other.RGB) == false)
            {
                return false;
            }
            
            if (this.TimeStamp == null && other.TimeStamp != null)
            {
                return false;
            }
            
            if (this.TimeStamp != null 
                && this.TimeStamp.Equals(other.TimeStamp) == false)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Constant hash: all materials collide, so hash containers and Join fall back to Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public object Clone()
        {
            // The copy gets a new list holding a clone of each property, and a null list stays
            // null; changing either material's list afterwards leaves the other untouched.
            var clone = this.MemberwiseClone() as IGarririaMaterial;
            clone.Properties = this.Properties == null ? null : new List<IGarririaProperty>(this.Properties?.Select(X => X.Clone()).OfType<IGarririaProperty>());
            return clone;
        }
    }
}
