using Garriria.RevitPlugin.MVVM;
using System.Collections.Generic;

namespace Garriria.RevitPlugin.Model.Rules.Configuration
{
    /// <summary>
    /// The root object of a rule file. The serializer reads and writes one IRuleSet per document.
    /// </summary>
    [ConcreteOf(typeof(IRuleSet))]
    public class RuleSet : IRuleSet
    {
        /// <summary>
        /// Gets or sets the group of <see cref="IRule"/>s.
        /// </summary>
        public List<IRule> Rules { get; set; }
    }
}
