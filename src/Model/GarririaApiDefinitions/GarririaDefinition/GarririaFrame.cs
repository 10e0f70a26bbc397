/*
 * Holds one frame of a Garriria system: two profiles, an insulation, up to four sides and a
 * property list, any of which may be null. IsEmpty reports whether all of them are unset. Equals
 * compares them member by member through each member's own Equals. Clone builds a deep copy by
 * cloning each member in turn. Every instance hashes to 0, so hash-based lookups and the Join
 * inside Equals decide matches by Equals alone.
 */
using System.Collections.Generic;
using System.Linq;
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    using System;

    [ConcreteOf(typeof(IGarririaFrame))]
    internal class GarririaFrame : IGarririaFrame, IEquatable<IGarririaFrame>, ICloneable
    {
        public IGarririaProfile HorizontalProfile { get; set; }

        public IGarririaProfile VerticalProfile { get; set; }

        public IGarririaInsulation Insulation { get; set; }

        public List<IGarririaProperty> Properties { get; set; }

        /// <summary>
        /// True only when all eight members are null; an empty but non-null Properties list makes
        /// the frame count as not empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (this.HorizontalProfile == null
                    && this.VerticalProfile == null
                    && this.Insulation == null
                    && this.Properties == null
                    && this.ExtriorSide == null
                    && this.Side2 == null
                    && this.Side3 == null
                    && this.Side4 == null)
                {
                    return true;
                }

                return false;
            }
        }

        public IGarririaSide ExtriorSide { get; set; }

        public IGarririaSide Side2 { get; set; }

        public IGarririaSide Side3 { get; set; }

        public IGarririaSide Side4 { get; set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IGarririaFrame);
        }
        
        /// <summary>
        /// Each single member passes when both sides are null, or when this side's value equals the
        /// other's; a null here against a value there fails. Join emits one pair per matching pair,
        /// so duplicates change the count: this [A] against other [A, A] yields 2 pairs and fails,
        /// while this [A, A] against other [A] also yields 2 and passes.
        /// </summary>
        public bool Equals(IGarririaFrame other)
        {
            if (other == null)
            {
                return false;
            }
            
            // Properties must all find a match in the other list by Equals; a null list on the
            // other side matches none, and extra items on the other side are not detected.
            if (this.Properties != null 
                && this.Properties.Join(other.Properties ?? Enumerable.Empty<IGarririaProperty>(), a => a, b => b, (a,b) => a).ToList().Count != this.Properties.Count)
            {
                return false;
            }

            // Null on this side is accepted only when the other side is null too; the same
            // two-step pattern repeats for every reference member below.
            if (this.HorizontalProfile == null && other.HorizontalProfile != null)
            {
                return false;
            }
            
            if (this.HorizontalProfile != null 
                && this.HorizontalProfile.Equals(other.HorizontalProfile) == false)
            {
                return false;
            }
            
            if (this.VerticalProfile == null && other.VerticalProfile != null)
            {
                return false;
            }
            
            if (this.VerticalProfile != null 
                && this.VerticalProfile.Equals(other.VerticalProfile) == false)
            {
                return false;
            }
            
            if (this.Insulation == null && other.Insulation != null)
            {
                return false;
            }
            
            if (this.Insulation != null 
                && this.Insulation.Equals(other.Insulation) == false)
            {
                return false;
            }
            
            if (this.ExtriorSide == null && other.ExtriorSide != null)
            {
                return false;
            }
            
            if (this.ExtriorSide != null 
                && this.ExtriorSide.Equals(other.ExtriorSide) == false)
            {
                return false;
            }
            
            if (this.Side2 == null && other.Side2 != null)
            {
                return false;
            }
            
            if (this.Side2 != null 
                && this.Side2.Equals(other.Side2) == false)
            {
                return false;
            }
            
            if (this.Side3 == null && other.Side3 != null)
            {
                return false;
            }
            
            if (this.Side3 != null 
                && this.Side3.Equals(other.Side3) == false)
            {
                return false;
            }
            
            if (this.Side4 == null && other.Side4 != null)
            {
                return false;
            }
            
            if (this.Side4 != null 
                && this.Side4.Equals(other.Side4) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A constant hash stays consistent with Equals whatever it compares, and it puts every
        /// frame in one bucket, so Join and dictionaries test each candidate with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Each member is replaced by its own clone, so the copy shares no profile, insulation,
        /// side or property object with the source; a clone that isn't of the expected interface
        /// becomes null through the as cast.
        /// </summary>
        public object Clone()
        {
            // A null Properties list stays null rather than becoming empty, so the copy keeps the
            // same IsEmpty result; OfType drops any cloned item that isn't an IGarririaProperty.
            return new GarririaFrame
            {
                ExtriorSide = this.ExtriorSide?.Clone() as IGarririaSide, 
                HorizontalProfile = this.HorizontalProfile?.Clone() as IGarririaProfile, 
                Insulation = this.Insulation?.Clone() as IGarririaInsulation, 
                Properties = this.Properties == null ? null : new List<IGarririaProperty>(this.Properties?.Select(X => X.Clone()).OfType<IGarririaProperty>()),
                Side2 = this.Side2?.Clone() as IGarririaSide,
                Side3 = this.Side3?.Clone() as IGarririaSide,
                Side4 = this.Side4?.Clone() as IGarririaSide,
                VerticalProfile = this.VerticalProfile?.Clone() as IGarririaProfile
            };
        }
    }
}
