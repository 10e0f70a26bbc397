/*
 * Describes a whole Garriria system: code, timestamp, rule, width, target type, frames and
 * properties. Equals first matches the property and frame lists through Join, which rests on the
 * items' own Equals, and then compares the scalar fields. Clone gives the copy its own cloned
 * lists, so frames and properties can be edited on one system without touching the other.
 */
using System.Collections.Generic;
using System.Linq;
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition
{
    using System;

    [ConcreteOf(typeof(IGarririaSystem))]
    internal class GarririaSystem : IGarririaSystem, IEquatable<IGarririaSystem>, ICloneable
    {
        public string Code { get; set; }

        public DateTime TimeStamp { get; set; }
        
        public List<IGarririaFrame> Frames { get; set; }
        
        public List<IGarririaProperty> Properties { get; set; }
        
        public string Rule { get; set; }
        
        public double Width { get; set; }
        
        public GarririaSystemTarget TargetType { get; set; }
        
        public override bool Equals(object obj)
        {
            return this.Equals(obj as IGarririaSystem);
        }
        
        /// <summary>
        /// Properties and Frames only need to be matched in the other lists; a null list on the
        /// other side matches none.
        /// </summary>
        public bool Equals(IGarririaSystem other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Properties != null 
                && this.Properties.Join(other.Properties ?? Enumerable.Empty<IGarririaProperty>(), a => a, b => b, (a,b) => a).ToList().Count != this.Properties.Count)
            {
                return false;
            }
            
            // Each frame here needs an equal frame in the other list, judged by the frame's
            // member-wise Equals; an other list with extra frames still passes.
            if (this.Frames != null)
            {
                if (this.Frames
                        .Join(other.Frames ?? Enumerable.Empty<IGarririaFrame>(), a => a, b => b, (a, b) => a)
                        .ToList().Count != this.Frames.Count)
                {
                    return false;
                }
            }

            // Code and Rule count only when set here; Width needs exact double equality, and
            // TargetType uses its own Equals.
            if (this.Code != null && this.Code.Equals(other.Code) == false)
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
            
            if (this.Rule != null && this.Rule.Equals(other.Rule) == false)
            {
                return false;
            }
            
            if (this.Width.Equals(other.Width) == false)
            {
                return false;
            }
            
            if (this.TargetType.Equals(other.TargetType) == false)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Same constant hash as the other definition types, so matching in Join and in hash
        /// containers rests on Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public object Clone()
        {
            // Code, Rule, Width, TargetType and TimeStamp come across through MemberwiseClone;
            // both lists are rebuilt from clones, and a null list stays null.
            var clone = this.MemberwiseClone() as IGarririaSystem;
            clone.Properties = this.Properties == null ? null : new List<IGarririaProperty>(this.Properties?.Select(X => X.Clone()).OfType<IGarririaProperty>());
            clone.Frames = this.Frames == null ? null : new List<IGarririaFrame>(this.Frames?.Select(X => X.Clone()).OfType<IGarririaFrame>()); 
            return clone;
        }
    }
}
