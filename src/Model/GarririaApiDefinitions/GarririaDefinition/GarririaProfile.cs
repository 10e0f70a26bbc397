/*
 * Describes a profile by type, thickness, material and material identifier; equality goes by the
 * identifier rather than by the material object, and cloning is shallow.
 */
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    using System;

    [ConcreteOf(typeof(IGarririaProfile))]
    public class GarririaProfile : IGarririaProfile, IEquatable<IGarririaProfile>, ICloneable
    {
        public string Type { get; set; }

        public double Thickness { get; set; }
        
        public IGarririaMaterial Material { get; set; }

        public string MaterialId { get; set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IGarririaProfile);
        }
        
        /// <summary>
        /// Material is not compared, so two profiles with the same MaterialId are equal even if
        /// their Material objects differ. string.Equals treats two null ids as equal, and a null
        /// against a value as unequal.
        /// </summary>
        public bool Equals(IGarririaProfile other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Type != null && this.Type.Equals(other.Type) == false)
            {
                return false;
            }
            
            if (this.Thickness.Equals(other.Thickness) == false)
            {
                return false;
            }
            
            if (!string.Equals(this.MaterialId, other.MaterialId))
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
        /// Shallow copy: the clone shares the same Material object as the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
