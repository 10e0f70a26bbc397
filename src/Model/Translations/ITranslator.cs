namespace Garriria.RevitPlugin.Model.Translations
{
    /// <summary>
    /// Defines the methods to translate
    /// </summary>
    public interface ITranslator
    {
        /// <summary>
        /// Translate the Ribbon menus based on supplied language code
        /// </summary>
        void TranslateRibbon(string code);
    }
}
