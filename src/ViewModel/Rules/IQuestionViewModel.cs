/*
 * Read-only view of one rule question: its label, the IQuestion, whether it targets a property and
 * whether a selection exists.
 */
namespace Garriria.RevitPlugin.ViewModel.Rules
{
    using Garriria.RevitPlugin.Model.Rules.Configuration;

    internal interface IQuestionViewModel
    {
        string Label { get; }

        bool IsPropertyTarget { get; }

        IQuestion Question { get; }

        bool HasSelection { get; }
    }
}
