using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.Rules.Configuration
{
    /// <summary>
    /// Represents an option for an answer to a question.
    /// </summary>
    [ConcreteOf(typeof(IOption))]
    public class Option : IOption
    {
        /// <summary>
        /// Gets or sets the option code. Foreign language independent reference.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Gets the label. Foreign language specific.
        /// </summary>
        public string Label { get; set; }
    }
}
