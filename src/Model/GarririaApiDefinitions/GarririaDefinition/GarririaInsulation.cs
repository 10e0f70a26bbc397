/*
 * Describes an insulation layer by type, thickness and material, with member-wise Equals and a
 * Clone that copies the values and deep-copies the material.
 */
namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    using System;
    using MVVM;

    [ConcreteOf(typeof(IGarririaInsulation))]
    internal class GarririaInsulation : IGarririaInsulation, IEquatable<IGarririaInsulation>, ICloneable
    {
        public string Type { get; set; }

        public double Thickness { get; set; }
        
        public IGarririaMaterial Material { get; set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IGarririaInsulation);
        }
        
        /// <summary>
        /// Type and Material are checked only when set here, so a null on this side matches
        /// anything. Thickness must be exactly equal as a double, so 0.3 and 0.1 + 0.2 differ.
        /// </summary>
        public bool Equals(IGarririaInsulation other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Type != null 
                && this.Type.Equals(other.Type) == false)
            {
                return false;
            }

            if (this.Thickness.Equals(other.Thickness) == false)
            {
                return false;
            }

            if (this.Material != null 
                && this.Material.Equals(other.Material) == false)
            {
                return false;
            }

            return true;
        }
        
        public override int GetHashCode()
        {
            return 0;
        }

        public object Clone()
        {
            // MemberwiseClone copies Type and Thickness; the Material reference it also copies is
            // swapped next for a clone, so the two insulations don't share one material object.
            var clone = this.MemberwiseClone() as IGarririaInsulation;
            clone.Material = this.Material?.Clone() as IGarririaMaterial;   
            return clone;
        }
    }
}
