/*
 * Defines a fixed set of wall checks in Dutch and English and runs them over the wall instances of
 * a Revit document. FetchActiveRules builds twelve rule objects, six per language. Each has
 * questions to put to the user and a CompiledRule delegate, and only the rules whose Language
 * equals the language setting are kept. RunRules pairs each rule with the document's element types
 * that hold stored system data in a target category, deserialises that data into a system object,
 * and calls the delegate for every instance of those types. Each call gets the user's question
 * answers and parameter choices. Delegates read numbers from Revit parameters and from the
 * system's coded properties through the private helpers, and their tuple decides which result list
 * the element id joins.
 */
using Autodesk.Revit.DB;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;
using Garriria.RevitPlugin.Model.Rules.Configuration;
using Garriria.RevitPlugin.Model.Rules.Configuration.Json;
using Garriria.RevitPlugin.Model.Rules.Parser;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.Types;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Properties;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Diag = System.Diagnostics;

namespace Garriria.RevitPlugin.Model.Rules
{
    [ConcreteOf(typeof(IRuleLogic))]
    internal class RuleLogic : IRuleLogic
    {
        /// <summary>
        /// One shared Dutch culture, created once for the class, so that catalogue values written
        /// with a decimal comma parse correctly whatever culture Revit runs under.
        /// </summary>
        static System.Globalization.CultureInfo nl_NL = new System.Globalization.CultureInfo("nl-NL");

        /// <summary>
        /// Answers whether the system's property with this code counts as present. It is true only
        /// when the first property with a matching Code has a value that is non-empty and is not
        /// "none" or "geen" in any letter case. The height rules use it to pick between the normal
        /// and the fire-rated height keys.
        /// </summary>
        private bool HasGarririaPropertyDefinedForLanguage(IGarririaSystem system, string propertyKey)
        {
            // Only the first property with this code is looked at; later duplicates are ignored.
            var property = system.Properties.FirstOrDefault(z => z.Code == propertyKey);
            if (property == null) { return false; }
            // A null Value fails both comparisons and is caught by the empty check that follows,
            // so the result is false.
            if (string.Equals(property.Value, "none", StringComparison.OrdinalIgnoreCase)) return false;
            if (string.Equals(property.Value, "geen", StringComparison.OrdinalIgnoreCase)) return false;
            if (string.IsNullOrEmpty(property.Value)) return false;
            return true;
        }

        /// <summary>
        /// Returns null when the property is missing or marked "none"/"geen". Any other text,
        /// including an empty string, goes to double.Parse with Dutch number rules, as the
        /// catalogue writes its values ("4,5" gives 4.5), and throws on text it cannot read.
        /// </summary>
        private double? GetGarririaPropertyValueAsDouble(IGarririaSystem system, string propertyKey)
        {
            // Same first-match lookup by Code as the presence check above, so both helpers agree
            // on which property is meant.
            var property = system.Properties.FirstOrDefault(z => z.Code == propertyKey);
            if (property == null) { return null; }
            if (string.Equals(property.Value, "none", StringComparison.OrdinalIgnoreCase)) return null;
            if (string.Equals(property.Value, "geen", StringComparison.OrdinalIgnoreCase)) return null;
            // A null Value passes the two checks above and makes double.Parse throw. RunRules
            // catches and logs that, and the element lands in neither result list.
            return double.Parse(property.Value, nl_NL);
        }

        /// <summary>
        /// Parameter type id prefixes offered to the user for the property-selection questions,
        /// matching Revit number and integer specs. Each question copies the list, so changing one
        /// question's list leaves this static list and the other questions untouched.
        /// </summary>
        private static List<string> NumberParameters = new List<string>() {
            "autodesk.spec.aec:number",
            "autodesk.spec:spec.int64",
            "autodesk.spec:spec.int32",
            "autodesk.spec:spec.int-"
        };

        /// <summary>
        /// Reads the first parameter whose type id starts with the given id, so the id works as a
        /// prefix and the first match wins. Double storage is returned as Revit stores it, which is
        /// internal units (feet for lengths). Integer storage is widened to double.
        /// </summary>
        private double? GetPropertyValueAsDouble(Element element, string parameterTypeId)
        {
            // GetTypeId is asked for every parameter of the element until one matches, so the cost
            // grows with the element's parameter count.
            var param = element.Parameters.OfType<Parameter>().FirstOrDefault(z => z.GetTypeId().TypeId.StartsWith(parameterTypeId));
            if (param == null) { return null; }

            switch (param.StorageType)
            {
                case StorageType.Double:
                    return param.AsDouble();
                case StorageType.Integer:
                    return param.AsInteger();
                case StorageType.String:
                    // Without a format provider this parses with the current culture, unlike the
                    // catalogue helper's Dutch parsing. A null or non-numeric string throws, and
                    // RunRules catches that.
                    return double.Parse(param.AsString());
            }

            // Reached for any other storage type, such as an element id. The exception is caught
            // and logged by RunRules like any other rule failure.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Integer variant of the parameter reader, with the same prefix lookup and the same null
        /// result when nothing matches.
        /// </summary>
        private int? GetPropertyValueAsInt(Element element, string parameterTypeId)
        {
            var param = element.Parameters.OfType<Parameter>().FirstOrDefault(z => z.GetTypeId().TypeId.StartsWith(parameterTypeId));
            if (param == null) { return null; }

            switch (param.StorageType)
            {
                case StorageType.Double:
                    // The cast truncates toward zero, so a stored 2.9 gives 2 and -2.9 gives -2.
                    return (int)param.AsDouble();
                case StorageType.Integer:
                    return param.AsInteger();
                case StorageType.String:
                    return int.Parse(param.AsString());
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// String variant of the parameter reader. Numbers are turned to text with the current
        /// culture's formatting.
        /// </summary>
        private string GetPropertyValueAsString(Element element, string parameterTypeId)
        {
            var param = element.Parameters.OfType<Parameter>().FirstOrDefault(z => z.GetTypeId().TypeId.StartsWith(parameterTypeId));
            if (param == null) { return null; }

            switch (param.StorageType)
            {
                case StorageType.Double:
                    return param.AsDouble().ToString();
                case StorageType.Integer:
                    return param.AsInteger().ToString();
                case StorageType.String:
                    return param.AsString();
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a new list on every call, so callers never share rule instances between calls. It
        /// is then narrowed to the rules whose Language equals Settings.Default.Language, for
        /// example six rules for "nl_NL" and none for a setting that matches no rule.
        /// </summary>
        public IList<IRule> FetchActiveRules(Document doc, CancellationToken cancellationToken)
        {
            var rules = new List<IRule>()
            {
                new Rule()
                {
                    // Compared exactly with the language setting, both here and again in RunRules.
                    Language = "nl_NL",
                    ResultLabel = "Kies een geschikt wandtype via de selector\u00A0of neem contact op met de Garriria Helpdesk per telefoon op 010-123 4567 of per E-mail aan helpdesk@support.example.",
                    Label = "Maximum Wandhoogte",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // This code is the key under which the user's answer appears in the
                            // question dictionary handed to CompiledRule.
                            Code = "DIN_18183",
                            Label = "De maximale wandhoogte van de Garriria wanden is bepaald volgens DIN 4103 en DIN 18183.\nHierin worden 2 toepassingsgebieden onderscheiden, waarbij het aantal aanwezige personen in de ruimte maatgevend is:",
                            IsPropertySelection = false,
                            Options = new List<IOption>()
                            {
                                new Option()
                                {
                                    // The option Code, not its label, is the value the rule
                                    // compares against, so both languages can share "TOEP1" and
                                    // "TOEP2".
                                    Label = "Toepassingsgebied 1",
                                    Code = "TOEP1"
                                },
                                new Option()
                                {
                                    Label = "Toepassingsgebied 2",
                                    Code = "TOEP2"
                                }
                            }
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // Without an answer to this question no height key can be chosen. The
                        // message marks the element as not evaluated, so it joins neither list.
                        if (!question.ContainsKey("DIN_18183"))
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, Question answer is missing ");
                        }

                        // The answer picks the catalogue key, and the "RTF" property picks its
                        // fire variant. For example, TOEP2 on a system with RTF "ja" uses
                        // maxheightfire2integer, while RTF "geen" uses maxheight2integer.
                        string key = null;
                        if (HasGarririaPropertyDefinedForLanguage(system,"RTF"))
                        {
                            if (question["DIN_18183"] == "TOEP1") { key = "maxheightfire1integer"; }
                            if (question["DIN_18183"] == "TOEP2") { key = "maxheightfire2integer"; }
                        }
                        else
                        {
                            if (question["DIN_18183"] == "TOEP1") { key = "maxheight1integer"; }
                            if (question["DIN_18183"] == "TOEP2") { key = "maxheight2integer"; }
                        }
                        
                       

                        // Any answer other than TOEP1 or TOEP2 leaves the key null and ends here
                        // as not evaluated.
                        if (string.IsNullOrEmpty(key))
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, system property is missing ");
                        }
                       

                        // The user height parameter of a Revit wall, returned in feet, which is
                        // Revit's internal length unit.
                        var elementHeight = GetPropertyValueAsDouble(element, "autodesk.revit.parameter:wallUserHeightParam");
                        if(elementHeight == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, height is missing ");
                        }

                        // The catalogue height is in millimetres with Dutch number formatting. A
                        // missing, "none" or "geen" value is reported as not evaluated.
                        var maxGarririaHeight = GetGarririaPropertyValueAsDouble(system, key);
                        if(maxGarririaHeight == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, pim property value is missing ");
                        }
                            

                        // Converts the millimetres to feet so that both sides compare in the same
                        // unit, for example 4000 mm becomes about 13.12 ft.
                        var maxHeightInternalUnits = UnitUtils.ConvertToInternalUnits(maxGarririaHeight.Value, UnitTypeId.Millimeters);

                        // With a 13.12 ft limit, a wall of 11.48 ft (3.5 m) gives (false, null)
                        // and meets the rule. A wall exactly at the limit or above it falls
                        // through to (true, null) and breaks it.
                        if (maxHeightInternalUnits > elementHeight) { return new Tuple<bool, string>(false, null); }

                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "nl_NL",
                    ResultLabel = "Voorzie de nodige dilataties conform de Garriria®-verwerkingsvoorschriften of neem contact op met de Garriria Helpdesk per telefoon 010-123 4567 of per E-mail aan helpdesk@support.example",
                    Label = "Maximale lengte",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>{ },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        var  key = "DILATATIE";
                       

                        if (string.IsNullOrEmpty(key))
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, system property is missing ");
                        }


                        // The wall's curve length, returned in feet.
                        var elementLength = GetPropertyValueAsDouble(element, "autodesk.revit.parameter:curveElemLength");
                        if(elementLength == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, length is missing ");
                        }

                        // The catalogue's maximum length between dilatations, expected in metres
                        // in Dutch number format.
                        var maxDilation = GetGarririaPropertyValueAsDouble(system, key);
                        if(maxDilation == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, pim property value is missing ");
                        }
                            

                        // Metres to feet, for example 15 m becomes about 49.21 ft.
                        var maxLengthInternalUnits = UnitUtils.ConvertToInternalUnits(maxDilation.Value, UnitTypeId.Meters);

                        // A 40 ft wall under a 49.21 ft limit gives (false, null). A wall of 49.21
                        // ft or longer returns (true, null).
                        if (maxLengthInternalUnits > elementLength) { return new Tuple<bool, string>(false, null); }

                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "nl_NL",
                    ResultLabel = "Voorgeschreven brandwerendheid niet behaald",
                    Label = "Brandwerendheid",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // This code is the key under which the type id of the user's chosen
                            // parameter appears in selectedParametersTargets.
                            Code = "BrandwerendheidParam",
                            IsPropertySelection = true,
                            PropertySelectionTargetTypes = new List<string>(NumberParameters),
                            Label = "Selecteer instance parameter met brandwerendheidswaarde"
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // The system's fire resistance value. Without it the rule does not apply
                        // to this system and the element is left out of both lists.
                        var systemValue = GetGarririaPropertyValueAsDouble(system,"BRANDWERENDHEID");
                        if (systemValue == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, not part of system");
                        }

                        // The user may have picked no parameter for this question; the element is
                        // then reported as not evaluated.
                        if(!selectedParametersTargets.ContainsKey("BrandwerendheidParam"))
                        {
                            return new Tuple<bool, string>(false, "not evaluated, no user parameter selected");
                        }

                        var selectedParam = selectedParametersTargets["BrandwerendheidParam"];
                        // The stored id is used as a prefix, so the first parameter whose type id
                        // begins with the chosen id supplies the value.
                        var value = GetPropertyValueAsDouble(element, selectedParam);

                        if(value == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, user parameter not set");
                        }

                        // Equality counts as met. With a system value of 60, a required 60 or 30
                        // gives (false, null), and a required 90 gives (true, null).
                        if(value <= systemValue.Value) { return new Tuple<bool, string>(false, null); }
                       
                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "nl_NL",
                    ResultLabel = "Voorgeschreven geluidisolatie RW niet behaald",
                    Label = "Geluidsisolatie Rw",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // Key for the user's chosen Rw parameter in selectedParametersTargets.
                            Code = "GeluidisolatieRwParam",
                            IsPropertySelection = true,
                            PropertySelectionTargetTypes = new List<string>(NumberParameters),
                            Label = "Selecteer instance parameter met geluidisolatieswaarde RW"
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // The system's Rw sound insulation, parsed with Dutch formatting, so
                        // "52,5" reads as 52.5.
                        var systemValue = GetGarririaPropertyValueAsDouble(system,"ASIRW");
                        if (systemValue == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, not part of system");
                        }

                        if(!selectedParametersTargets.ContainsKey("GeluidisolatieRwParam"))
                        {
                            return new Tuple<bool, string>(false, "not evaluated, no user parameter selected");
                        }

                        var selectedParam = selectedParametersTargets["GeluidisolatieRwParam"];
                        // Read with the same prefix lookup as every user-selected parameter. A
                        // text-stored parameter is parsed with the current culture.
                        var value = GetPropertyValueAsDouble(element, selectedParam);

                        if(value == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, user parameter not set");
                        }

                        // With a system Rw of 52, a required 50 meets the rule and a required 55
                        // breaks it.
                        if(value <= systemValue.Value) { return new Tuple<bool, string>(false, null); }
                       
                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "nl_NL",
                    ResultLabel = "Voorgeschreven geluidisolatie DnT,a,k niet behaald",
                    Label = "Geluidisolatie DnT,a,k",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // Key for the user's chosen DnT,a,k parameter.
                            Code = "GeluidsisolatieDntParam",
                            IsPropertySelection = true,
                            PropertySelectionTargetTypes = new List<string>(NumberParameters),
                            Label = "Selecteer instance parameter met geluidisolatieswaarde DnT,a,k"
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // The system's airborne sound insulation value. A missing, "none" or
                        // "geen" value leaves the element unevaluated.
                        var systemValue = GetGarririaPropertyValueAsDouble(system, "LUCHTGELUIDISOLATIE_DNT_A_K");
                        if(systemValue == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, not part of system");
                        }

                        if(!selectedParametersTargets.ContainsKey("GeluidsisolatieDntParam"))
                        {
                            return new Tuple<bool, string>(false, "not evaluated, no user parameter selected");
                        }

                        var selectedParam = selectedParametersTargets["GeluidsisolatieDntParam"];
                        var value = GetPropertyValueAsDouble(element, selectedParam);
                        if(value == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, user parameter not set");
                        }

                        // Same comparison as the other user-parameter rules: a required value at
                        // or below the system value gives (false, null).
                        if(value <= systemValue.Value) { return new Tuple<bool, string>(false, null); }
                       
                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "nl_NL",
                    ResultLabel = "Voorgeschreven maximum belasting wordt door het wandsysteem overschreden",
                    Label = "Maximale belasting",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // Key for the user's chosen load parameter.
                            Code = "MaximaleBelastingParam",
                            IsPropertySelection = true,
                            PropertySelectionTargetTypes = new List<string>(NumberParameters),
                            Label = "Selecteer instance parameter met maximale belasting"
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // The catalogue key for the system's load figure, which is multiplied by
                        // the wall height below.
                        var key = "Weight";
                        if (string.IsNullOrEmpty(key))
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, system property is missing ");
                        }

                        var systemMaxLoad = GetGarririaPropertyValueAsDouble(system, key);
                        if(systemMaxLoad == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, not part of system");
                        }

                        // The height check comes before the parameter-choice check. A wall without
                        // a height is reported as "height is missing" even when no parameter was
                        // chosen.
                        var wallHeight = GetPropertyValueAsDouble(element, "autodesk.revit.parameter:wallUserHeightParam");

                        if(wallHeight == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, height is missing ");
                        }

                        if(!selectedParametersTargets.ContainsKey("MaximaleBelastingParam"))
                        {
                            return new Tuple<bool, string>(false, "not evaluated, no user parameter selected");
                        }

                        var selectedParam = selectedParametersTargets["MaximaleBelastingParam"];
                        var selectedParamValue = GetPropertyValueAsDouble(element, selectedParam);
                        if(selectedParamValue == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, user parameter not set");
                        }
                        // Feet back to metres, because the catalogue figure is combined with a
                        // height in metres. For example, 9.84 ft becomes about 3.0 m.
                        var wallHeightInMeters = UnitUtils.ConvertFromInternalUnits(
                            wallHeight.Value,
                            UnitTypeId.Meters);

                        // With a Weight of "0,5" and a 3.0 m wall, the product is 1.5. A selected
                        // value of 2 gives (false, null), and a selected value of 1 gives (true,
                        // null).
                        if((systemMaxLoad.Value * wallHeightInMeters) <= selectedParamValue) { return new Tuple<bool, string>(false, null); }
                       
                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "en_US",
                    ResultLabel = "Choose a suitable wall type with the selector or contact the Garriria Helpdesk by telephone on 010-123 4567 or by email to helpdesk@support.example.",
                    Label = "Maximum Wall Height",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // The same question code and option codes as the Dutch height rule, so
                            // stored answers work in either language.
                            Code = "DIN_18183",
                            Label = "The maximum wall height of the Garriria walls is determined in accordance with DIN 4103 and DIN 18183.\n Two areas of application are distinguished, where the number of people present in the room is decisive:",
                            IsPropertySelection = false,
                            Options = new List<IOption>()
                            {
                                new Option()
                                {
                                    Label = "Area of application 1",
                                    Code = "TOEP1"
                                },
                                new Option()
                                {
                                    Label = "Area of application 2",
                                    Code = "TOEP2"
                                }
                            }
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // As in the Dutch height rule, a missing answer means no key can be
                        // chosen.
                        if (!question.ContainsKey("DIN_18183"))
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, Question answer is missing ");
                        }

                       

                        // The key choice matches the Dutch rule. For example, TOEP1 without an RTF
                        // value uses maxheight1integer.
                        string key = null;
                        if (HasGarririaPropertyDefinedForLanguage(system, "RTF"))
                        {
                            if (question["DIN_18183"] == "TOEP1") { key = "maxheightfire1integer"; }
                            if (question["DIN_18183"] == "TOEP2") { key = "maxheightfire2integer"; }
                        }
                        else
                        {
                            if (question["DIN_18183"] == "TOEP1") { key = "maxheight1integer"; }
                            if (question["DIN_18183"] == "TOEP2") { key = "maxheight2integer"; }
                        }

                      
                        if (string.IsNullOrEmpty(key))
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, system property is missing ");
                        }
                        

                        // Wall height in feet, read through the same prefix lookup.
                        var elementHeight = GetPropertyValueAsDouble(element, "autodesk.revit.parameter:wallUserHeightParam");
                        if(elementHeight == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, height is missing ");
                        }

                        var maxGarririaHeight = GetGarririaPropertyValueAsDouble(system, key);
                        if(maxGarririaHeight == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, pim property value is missing ");
                        }
                            

                        // For example, 3000 mm becomes about 9.84 ft.
                        var maxHeightInternalUnits = UnitUtils.ConvertToInternalUnits(maxGarririaHeight.Value, UnitTypeId.Millimeters);

                        // With a 9.84 ft limit, a 9.0 ft wall gives (false, null), and a 10.0 ft
                        // wall returns (true, null).
                        if (maxHeightInternalUnits > elementHeight) { return new Tuple<bool, string>(false, null); }

                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "en_US",
                    ResultLabel = "Provide the necessary dilations in accordance with the Garriria processing instructions or contact the Garriria Helpdesk by telephone 010-123 4567 or by e-mail to helpdesk@support.example",
                    Label = "Maximum length",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>{ },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // The same dilatation key as the Dutch length rule, so both languages read
                        // the same catalogue value.
                        var  key = "DILATATIE";
                       

                        if (string.IsNullOrEmpty(key))
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, system property is missing ");
                        }


                        // Curve length in feet, or null when the wall has no such parameter.
                        var elementLength = GetPropertyValueAsDouble(element, "autodesk.revit.parameter:curveElemLength");
                        if(elementLength == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, length is missing ");
                        }

                        var maxDilation = GetGarririaPropertyValueAsDouble(system, key);
                        if(maxDilation == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, pim property value is missing ");
                        }
                            

                        // For example, 10 m becomes about 32.81 ft.
                        var maxLengthInternalUnits = UnitUtils.ConvertToInternalUnits(maxDilation.Value, UnitTypeId.Meters);

                        // A wall of 32.81 ft or longer returns (true, null); a shorter one gives
                        // (false, null).
                        if (maxLengthInternalUnits > elementLength) { return new Tuple<bool, string>(false, null); }

                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "en_US",
                    ResultLabel = "Prescribed fire resistance not achieved",
                    Label = "Fire resistance",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // The same code as the Dutch fire rule, so one parameter choice serves
                            // both languages.
                            Code = "BrandwerendheidParam",
                            IsPropertySelection = true,
                            PropertySelectionTargetTypes = new List<string>(NumberParameters),
                            Label = "Select the instance parameter (numeric) with which you want to check the fire resistance."
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // Parsed with Dutch formatting whatever the language setting, so "30"
                        // reads as 30 and "1,5" as 1.5.
                        var systemValue = GetGarririaPropertyValueAsDouble(system,"BRANDWERENDHEID");
                        if (systemValue == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, not part of system");
                        }

                        if(!selectedParametersTargets.ContainsKey("BrandwerendheidParam"))
                        {
                            return new Tuple<bool, string>(false, "not evaluated, no user parameter selected");
                        }

                        var selectedParam = selectedParametersTargets["BrandwerendheidParam"];
                        // A parameter stored as an element id throws in the reader. It is logged
                        // by RunRules and counts in neither list.
                        var value = GetPropertyValueAsDouble(element, selectedParam);

                        if(value == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, user parameter not set");
                        }

                        // With a system value of 30, a required 30 meets the rule and a required
                        // 60 breaks it.
                        if(value <= systemValue.Value) { return new Tuple<bool, string>(false, null); }
                       
                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "en_US",
                    ResultLabel = "Prescribed sound insulation RW not achieved",
                    Label = "Sound insulation Rw",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // Shares its key with the Dutch Rw rule.
                            Code = "GeluidisolatieRwParam",
                            IsPropertySelection = true,
                            PropertySelectionTargetTypes = new List<string>(NumberParameters),
                            Label = "Select the instance parameter (numeric) with which you want to check the Sound Insulation Rw."
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // A missing Rw value means the rule does not apply to this system.
                        var systemValue = GetGarririaPropertyValueAsDouble(system,"ASIRW");
                        if (systemValue == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, not part of system");
                        }

                        if(!selectedParametersTargets.ContainsKey("GeluidisolatieRwParam"))
                        {
                            return new Tuple<bool, string>(false, "not evaluated, no user parameter selected");
                        }

                        var selectedParam = selectedParametersTargets["GeluidisolatieRwParam"];
                        var value = GetPropertyValueAsDouble(element, selectedParam);

                        if(value == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, user parameter not set");
                        }

                        // With a system Rw of 45, a required 44 gives (false, null) and a required
                        // 47 gives (true, null).
                        if(value <= systemValue.Value) { return new Tuple<bool, string>(false, null); }
                       
                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "en_US",
                    ResultLabel = "Prescribed sound insulation DnT,a,k not achieved",
                    Label = "Sound insulation DnT,a,k",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // Shares its key with the Dutch DnT,a,k rule.
                            Code = "GeluidsisolatieDntParam",
                            IsPropertySelection = true,
                            PropertySelectionTargetTypes = new List<string>(NumberParameters),
                            Label = "Select the instance parameter (numeric) with which you want to check the Sound Insulation DnT,a,k."
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // Read in Dutch number format, like every catalogue value.
                        var systemValue = GetGarririaPropertyValueAsDouble(system, "LUCHTGELUIDISOLATIE_DNT_A_K");
                        if(systemValue == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, not part of system");
                        }

                        if(!selectedParametersTargets.ContainsKey("GeluidsisolatieDntParam"))
                        {
                            return new Tuple<bool, string>(false, "not evaluated, no user parameter selected");
                        }

                        var selectedParam = selectedParametersTargets["GeluidsisolatieDntParam"];
                        var value = GetPropertyValueAsDouble(element, selectedParam);
                        if(value == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, user parameter not set");
                        }

                        // A required value equal to the system value counts as met.
                        if(value <= systemValue.Value) { return new Tuple<bool, string>(false, null); }
                       
                        return new Tuple<bool, string>(true, null);
                    }
                },
                new Rule()
                {
                    Language = "en_US",
                    ResultLabel = "Prescribed maximum load is exceeded by the wall system",
                    Label = "Maximum load",
                    TargetPlatform = "REVIT",
                    TargetCategories = new List<BuiltInCategory> {BuiltInCategory.OST_Walls },
                    Questions = new List<IQuestion>
                    {
                        new Question()
                        {
                            // Shares its key with the Dutch load rule.
                            Code = "MaximaleBelastingParam",
                            IsPropertySelection = true,
                            PropertySelectionTargetTypes = new List<string>(NumberParameters),
                            Label = "Select the instance parameter (numeric) with which you want to check the Maximum load."
                        }
                    },
                    CompiledRule = (Element element, IGarririaSystem system, Dictionary<string, string> question, Dictionary<string, string> selectedParametersTargets) =>
                    {
                        // Same catalogue key as the Dutch load rule.
                        var key = "Weight";
                        if (string.IsNullOrEmpty(key))
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, system property is missing ");
                        }

                        var systemMaxLoad = GetGarririaPropertyValueAsDouble(system, key);
                        if(systemMaxLoad == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, not part of system");
                        }

                        // Wall height in feet, converted to metres below.
                        var wallHeight = GetPropertyValueAsDouble(element, "autodesk.revit.parameter:wallUserHeightParam");

                        if(wallHeight == null)
                        {
                            return new Tuple<bool, string>(false, "Could not be evaluated, height is missing ");
                        }

                        if(!selectedParametersTargets.ContainsKey("MaximaleBelastingParam"))
                        {
                            return new Tuple<bool, string>(false, "not evaluated, no user parameter selected");
                        }

                        var selectedParam = selectedParametersTargets["MaximaleBelastingParam"];
                        var selectedParamValue = GetPropertyValueAsDouble(element, selectedParam);
                        if(selectedParamValue == null)
                        {
                            return new Tuple<bool, string>(false, "not evaluated, user parameter not set");
                        }
                        // For example, 13.12 ft becomes about 4.0 m.
                        var wallHeightInMeters = UnitUtils.ConvertFromInternalUnits(
                            wallHeight.Value,
                            UnitTypeId.Meters);

                        // With a Weight of 0.25 and a 4.0 m wall, the product is 1.0. A selected
                        // value of exactly 1.0 gives (false, null), and anything below it gives
                        // (true, null).
                        if((systemMaxLoad.Value * wallHeightInMeters) <= selectedParamValue) { return new Tuple<bool, string>(false, null); }
                       
                        return new Tuple<bool, string>(true, null);
                    }
                }
            };
            return rules.Where(z => z.Language == Settings.Default.Language).ToList();
        }

        public IList<IRuleEvaluationResult> RunRules(Document doc,
            List<IRule> rules,
            Dictionary<string, string> questionAnswers,
            Dictionary<string, string> parameterSelections,
            CancellationToken cancellationToken)
        {
            // With no Garriria element types in the document there is nothing to check, and an
            // empty list is returned before any rule is mapped.
            var elementTypes = ServiceLocator.Instance.GetInstance<IGarririaSystemToTargetElementType>().FetchAllGarririaElementTypes(doc);
            // Count() walks the returned sequence once just to test for emptiness.
            if (elementTypes.Count() == 0) { return new List<IRuleEvaluationResult>(); }

            // Only element types that carry GarririaElementStorage have a stored system definition,
            // so types without it are never checked by any rule.
            var storedTypes = elementTypes.Where(X => X.IsExtended<GarririaElementStorage>()).ToList();

            // Resolved once and reused for every deserialisation in the loop below.
            var systemSerializer = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();
            var logger = ServiceLocator.Instance.Resolve<ILogger>();

            // Maps each rule to the pairs of element type and deserialised system it applies to.
            // The rule object itself is the key, so the same rule instance twice in the input list
            // makes Add throw.
            var ruleToTypeMap = new Dictionary<IRule, List<Tuple<ElementType, IGarririaSystem>>>();
            // Every input rule is mapped here, including any whose language does not match the
            // setting. Their systems are still deserialised, even though the loop below skips
            // those rules.
            rules.ForEach(X =>
            {
                // The type's category id is cast to BuiltInCategory to test it against the rule's
                // target list. A type's stored JSON is deserialised once per matching rule, so
                // twelve matching rules would deserialise it twelve times.
                ruleToTypeMap.Add(X, storedTypes
                   .Where(z => X.TargetCategories.Contains((BuiltInCategory)z.Category.Id.IntegerValue))
                   .Select(o => new Tuple<ElementType, IGarririaSystem>(o, systemSerializer.DeserializeToSystem(o.Extend<GarririaElementStorage>().JsonObject, cancellationToken)))
                   .ToList());
            });

            var result = new List<IRuleEvaluationResult>();
            // Filters by language a second time, so rules passed in from elsewhere in another
            // language are skipped.
            foreach (var rule in ruleToTypeMap.Where(z => z.Key.Language == Settings.Default.Language))
            {
                // A result is added for every applicable rule before any element is checked. Rules
                // with no matching elements still appear, with empty lists.
                var res = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IRuleEvaluationResult>();
                res.Rule = rule.Key;
                result.Add(res);

                foreach (var targetElementTypeAndSystem in rule.Value)
                {
                    // Finds the instances, not types, in the element type's category whose type id
                    // equals that element type's id. The list is built up front before any rule
                    // runs.
                    foreach (var element in new FilteredElementCollector(doc)
                    .OfCategoryId(targetElementTypeAndSystem.Item1.Category.Id)
                    .WhereElementIsNotElementType()
                    .Where(X => X.GetTypeId() == targetElementTypeAndSystem.Item1.Id)
                    .OfType<Element>()
                    .ToList()
                    )
                    {
                        // One failing element does not stop the run. Its exception is logged, and
                        // the element joins neither list.
                        try
                        {
                            // The same answer and selection dictionaries go to every rule and
                            // element. Each delegate picks out only the keys of its own questions.
                            var testResult = rule.Key.CompiledRule(element, targetElementTypeAndSystem.Item2, questionAnswers, parameterSelections);

                            if (testResult.Item1)
                            {
                                res.RuleEvaluatedPositiveOnItems.Add(element.Id);
                            }
                            else
                            {
                                // A false result with a message means "not evaluated", and that
                                // element is left out of both lists. The result view counts the
                                // positive list as failed and the negative one as met, so every
                                // CompiledRule returns (true, null) when the element breaks the
                                // rule, (false, null) when it meets it, and (false, text) when it
                                // cannot decide.
                                if (string.IsNullOrEmpty(testResult.Item2)) { res.RuleEvaluatedNegativeOnItems.Add(element.Id); }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged both to the .NET trace listeners and to the Serilog logger,
                            // with the element's name and the exception message but not its stack
                            // trace.
                            Diag.Trace.TraceWarning($"Failed to execute Function on type {element.Name},   ex: {ex.Message}");
                            logger.Warning($"Failed to execute Function on type {element.Name},   ex: {ex.Message}");
                        }
                    }
                }
            }

            // One entry for each rule that passed the language filter, in dictionary enumeration
            // order.
            return result;
        }
    }
}
