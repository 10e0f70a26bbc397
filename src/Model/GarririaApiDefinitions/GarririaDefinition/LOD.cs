/*
 * Describes a level of detail: a display name, a number that orders levels, and flags for what
 * that level generates. CompareTo sorts by LodNumber alone, while Equals also checks the name and
 * two of the flags. ToString shows the display name.
 */
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    using System;

    [ConcreteOf(typeof(ILOD))]
    internal class LOD : ILOD, IComparable<ILOD>, IEquatable<LOD>
    {
        public string DisplayName { get; set; }

        public int LodNumber { get; set; }
        
        public bool GeneratesFrames { get; set; }

        public bool GeneratesInsulation { get; set; }

        public bool AddInsulationNameToFrame { get; set; }
        
        public bool GeneratesPlateDetail { get; set; }

        /// <summary>
        /// Orders by LodNumber only, so 100 sorts before 200 whatever the names; a null other
        /// counts as lower and gives 1.
        /// </summary>
        public int CompareTo(ILOD other)
        {
            if (other == null)
            {
                return 1;
            }

            if (this.LodNumber == other.LodNumber)
            {
                return 0;
            }

            if (this.LodNumber < other.LodNumber)
            {
                return -1;
            }

            return 1;
        }
        
        /// <summary>
        /// Only LOD instances can be equal here; null or any other ILOD implementation yields
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as LOD);
        }
        
        /// <summary>
        /// GeneratesInsulation and AddInsulationNameToFrame take no part, so two levels that differ
        /// only in those flags are equal; a null DisplayName here matches any name.
        /// </summary>
        public bool Equals(LOD other)
        {
            if (other == null)
            {
                return false;
            }
            
            if (this.DisplayName != null && this.DisplayName.Equals(other.DisplayName) == false)
            {
                return false;
            }
            
            if (this.LodNumber.Equals(other.LodNumber) == false)
            {
                return false;
            }
            
            if (this.GeneratesFrames.Equals(other.GeneratesFrames) == false)
            {
                return false;
            }
            
            if (this.GeneratesPlateDetail.Equals(other.GeneratesPlateDetail) == false)
            {
                return false;
            }
            return true;
        }
        
        public override int GetHashCode()
        {
            return 0;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
