/*
 * Describes one side of a frame by material, material identifier and thickness, with member-wise
 * equality and a Clone that deep-copies the material.
 */
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    using System;

    [ConcreteOf(typeof(IGarririaSide))]
    internal class GarririaSide : IGarririaSide, IEquatable<IGarririaSide>, ICloneable
    {
        public IGarririaMaterial Material { get; set; }
        
        public string MaterialId { get; set; }

        public double Thickness { get; set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IGarririaSide);
        }
        
        /// <summary>
        /// Material and MaterialId are skipped when null here. Unlike GarririaProfile, both the
        /// material object and the id must match when set. Thickness needs exact double equality.
        /// </summary>
        public bool Equals(IGarririaSide other)
        {
            if (other == null)
            {
                return false;
            }
            
            if (this.Material != null 
                && this.Material.Equals(other.Material) == false)
            {
                return false;
            }
            
            if (this.MaterialId != null && this.MaterialId.Equals(other.MaterialId) == false)
            {
                return false;
            }
            
            if (this.Thickness.Equals(other.Thickness) == false)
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
            // The Material reference copied by MemberwiseClone is replaced with a clone, so the
            // two sides don't share it.
            var clone = this.MemberwiseClone() as IGarririaSide;
            clone.Material = this.Material?.Clone() as IGarririaMaterial;
            return clone;
        }
    }
}
