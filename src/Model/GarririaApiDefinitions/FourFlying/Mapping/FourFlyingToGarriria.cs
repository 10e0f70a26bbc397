/*
 * Converts an ISystem4FL record into an IGarririaSystem. ToSystem copies the code and timestamp,
 * picks the target type from the template_type attribute and splits the composition attributes
 * into up to three frames through ParseOutFrames. It also gathers properties in three languages
 * from the property sets, the composition attributes and the general attributes, and reads the
 * width and the rule text. Each frame is built only from its own attributes: boards for up to four
 * layers, acoustic insulation, and horizontal and vertical profiles. Materials come from the
 * caller's materialMapper, which takes a type name and optional extra attributes. Every model
 * object is created by the IConcreteFactory from the ServiceLocator, and numeric text is parsed
 * with the nl-NL culture.
 */
using System.Globalization;
using System.Net;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.MVVM;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping;

internal static class FourFlyingToGarriria
{
    static CultureInfo en_US = new CultureInfo("en-US");
    /// <summary>
    /// Dutch number format is used for every parse in this class, so "12,5" reads as 12.5 and a dot
    /// is taken as a thousands separator.
    /// </summary>
    static CultureInfo nl_NL = new CultureInfo("nl-NL");

    /// <summary>
    /// IsFrameAttribute assigns an attribute to frame 1 when its Id equals one of these enum names,
    /// ignoring case. The three frame lists share no names, so each attribute lands in at most one
    /// frame.
    /// </summary>
    static List<FLAttribute> Frame1_Attributes = new() {FLAttribute.REGEL_FRAME_1,
                                                FLAttribute.STIJL_FRAME_1,
                                                FLAttribute.PLAAT_ZIJDE_1_LAAG_1_BUITEN_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_1_LAAG_1_BUITEN_TYPE,
                                                FLAttribute.PLAAT_ZIJDE_1_LAAG_2_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_1_LAAG_2_TYPE,
                                                FLAttribute.PLAAT_ZIJDE_1_LAAG_3_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_1_LAAG_3_TYPE,
                                                FLAttribute.PLAAT_ZIJDE_1_LAAG_4_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_1_LAAG_4_TYPE,
                                                FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_1_DIKTE,
                                                FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_1_MASSADICHTHEID,
                                                FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_1_TYPE,
    };

    /// <summary>
    /// Frame 2 counterpart of Frame1_Attributes. It selects REGEL/STIJL frame 2, the side 2 board
    /// layers and the frame 2 insulation.
    /// </summary>
    static List<FLAttribute> Frame2_Attributes = new() {
                                                FLAttribute.REGEL_FRAME_2,
                                                FLAttribute.STIJL_FRAME_2,
                                                FLAttribute.PLAAT_ZIJDE_2_LAAG_1_BUITEN_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_2_LAAG_1_BUITEN_TYPE,
                                                FLAttribute.PLAAT_ZIJDE_2_LAAG_2_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_2_LAAG_2_TYPE,
                                                FLAttribute.PLAAT_ZIJDE_2_LAAG_3_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_2_LAAG_3_TYPE,
                                                FLAttribute.PLAAT_ZIJDE_2_LAAG_4_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_2_LAAG_4_TYPE,
                                                FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_2_DIKTE,
                                                FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_2_MASSADICHTHEID,
                                                FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_2_TYPE,
    };

    /// <summary>
    /// Frame 3 counterpart, covering side 3 board layers and frame 3 insulation.
    /// </summary>
    static List<FLAttribute> Frame3_Attributes = new() {
                                                FLAttribute.REGEL_FRAME_3,
                                                FLAttribute.STIJL_FRAME_3,
                                                FLAttribute.PLAAT_ZIJDE_3_LAAG_1_BUITEN_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_3_LAAG_1_BUITEN_TYPE,
                                                FLAttribute.PLAAT_ZIJDE_3_LAAG_2_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_3_LAAG_2_TYPE,
                                                FLAttribute.PLAAT_ZIJDE_3_LAAG_3_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_3_LAAG_3_TYPE,
                                                FLAttribute.PLAAT_ZIJDE_3_LAAG_4_DIKTE,
                                                FLAttribute.PLAAT_ZIJDE_3_LAAG_4_TYPE,
                                                FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_3_DIKTE,
                                                FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_3_MASSADICHTHEID,
                                                FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_3_TYPE
    };

    /// <summary>
    /// Maps the Dutch value of the template_type attribute to a target, compared
    /// case-insensitively, so "vloer" also gives Floor. A value not listed here falls back to Wall
    /// in ToSystem.
    /// </summary>
    static List<Tuple<string, GarririaSystemTarget>> SysteemMapping = new() {
        new Tuple<string, GarririaSystemTarget>("VLOER",GarririaSystemTarget.Floor),
        new Tuple<string, GarririaSystemTarget>("SchW",GarririaSystemTarget.Wall),
        new Tuple<string, GarririaSystemTarget>("PLAFOND",GarririaSystemTarget.Ceiling),
    };

    /// <summary>
    /// Layer 1 board type ids for all three sides. GenerateBoard receives one frame's already
    /// filtered attributes, so only that frame's side can match. The Dikte and later layer lists
    /// follow the same pattern.
    /// </summary>
    static List<FLAttribute> Plaat1_Type = new()
                        {FLAttribute.PLAAT_ZIJDE_1_LAAG_1_BUITEN_TYPE,
                         FLAttribute.PLAAT_ZIJDE_2_LAAG_1_BUITEN_TYPE,
                         FLAttribute.PLAAT_ZIJDE_3_LAAG_1_BUITEN_TYPE,
                        };

    static List<FLAttribute> Plaat1_Dikte = new()
                        {FLAttribute.PLAAT_ZIJDE_1_LAAG_1_BUITEN_DIKTE,
                         FLAttribute.PLAAT_ZIJDE_2_LAAG_1_BUITEN_DIKTE,
                         FLAttribute.PLAAT_ZIJDE_3_LAAG_1_BUITEN_DIKTE,
                        };

    static List<FLAttribute> Plaat2_Type = new()
                        {FLAttribute.PLAAT_ZIJDE_1_LAAG_2_TYPE,
                         FLAttribute.PLAAT_ZIJDE_2_LAAG_2_TYPE,
                         FLAttribute.PLAAT_ZIJDE_3_LAAG_2_TYPE,
                        };

    static List<FLAttribute> Plaat2_Dikte = new()
                        {FLAttribute.PLAAT_ZIJDE_1_LAAG_2_DIKTE,
                         FLAttribute.PLAAT_ZIJDE_2_LAAG_2_DIKTE,
                         FLAttribute.PLAAT_ZIJDE_3_LAAG_2_DIKTE,
                        };

    static List<FLAttribute> Plaat3_Type = new()
                        {FLAttribute.PLAAT_ZIJDE_1_LAAG_3_TYPE,
                         FLAttribute.PLAAT_ZIJDE_2_LAAG_3_TYPE,
                         FLAttribute.PLAAT_ZIJDE_3_LAAG_3_TYPE,
                        };

    static List<FLAttribute> Plaat3_Dikte = new()
                        {FLAttribute.PLAAT_ZIJDE_1_LAAG_3_DIKTE,
                         FLAttribute.PLAAT_ZIJDE_2_LAAG_3_DIKTE,
                         FLAttribute.PLAAT_ZIJDE_3_LAAG_3_DIKTE,
                        };

    static List<FLAttribute> Plaat4_Type = new()
                        {FLAttribute.PLAAT_ZIJDE_1_LAAG_4_TYPE,
                         FLAttribute.PLAAT_ZIJDE_2_LAAG_4_TYPE,
                         FLAttribute.PLAAT_ZIJDE_3_LAAG_4_TYPE,
                        };

    static List<FLAttribute> Plaat4_Dikte = new()
                        {FLAttribute.PLAAT_ZIJDE_1_LAAG_4_DIKTE,
                         FLAttribute.PLAAT_ZIJDE_2_LAAG_4_DIKTE,
                         FLAttribute.PLAAT_ZIJDE_3_LAAG_4_DIKTE,
                        };

    const string SYSTEM_TYPE_IDENTIFIER = "template_type";

    /// <summary>
    /// Builds the system in a fixed order: identity, target type, frames, properties, width, rule.
    /// It throws ArgumentException when the general attributes lack template_type.
    /// </summary>
    public static IGarririaSystem ToSystem(this ISystem4FL sys, Func<string, IAttribute4FL[], IMaterial4FL> materialMapper)
    {
        IGarririaSystem res = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IGarririaSystem>();
        res.Code = sys.Id;
        res.TimeStamp = sys.TimeStamp;

        // The lookup ignores case. A template_type attribute whose Value is null is still found,
        // but it then matches no mapping and the target becomes Wall.
        IAttribute4FL typeAtr = sys.GeneralAttributes.FirstOrDefault(X => string.Equals(X.Id, SYSTEM_TYPE_IDENTIFIER, StringComparison.OrdinalIgnoreCase));

        if(typeAtr == null)
        {
            throw new ArgumentException("System Type has no Template Type identifier, unknown system type");
        }

        Tuple<string, GarririaSystemTarget>? targetMapping = SysteemMapping.FirstOrDefault(X => string.Equals(X.Item1, typeAtr.Value?.nl_NL, StringComparison.OrdinalIgnoreCase));

        if (targetMapping != null)
        {
            res.TargetType = targetMapping.Item2;
        }
        else
        {
            //Rollback to Wall
            res.TargetType = GarririaSystemTarget.Wall;
        }
        // Frames keep the order ParseOutFrames yields, which is frame 1, frame 3, frame 2. Frames
        // without any attributes are left out.
        res.Frames = sys.CompositionAttributes.ToList().ParseOutFrames(materialMapper).ToList();
        // Properties are appended without merging: property sets first, then composition
        // attributes, then general attributes. One attribute can produce up to three entries, one
        // per language, and the same code can appear from more than one source.
        res.Properties = sys.PropertySets.SelectMany((IFourFlyingPropertyset Z) => Z.Attributes).ToList().AttributesToProperties();
        res.Properties = res.Properties.Concat(sys.CompositionAttributes.AttributesToProperties()).ToList();
        res.Properties = res.Properties.Concat(sys.GeneralAttributes.AttributesToProperties()).ToList();

        IAttribute4FL thickness = sys.CompositionAttributes.ToList().GetAttribute(FLAttribute.Thickness);

        if (thickness != null)
        {
            // Parsed in Dutch format, so "100,5" gives a width of 100.5. Text that cannot be
            // parsed raises a FormatException from double.Parse. Without a Thickness attribute,
            // Width keeps its factory value.
            res.Width = double.Parse(thickness.Value.nl_NL, nl_NL);
        }

        IAttribute4FL bimRules = sys.CompositionAttributes.FirstOrDefault(X => string.Equals(X.Id, FLAttribute.BIM_regels.ToString(), StringComparison.OrdinalIgnoreCase));
        // True only when the attribute, its Value and the Dutch text are all non-null.
        if(bimRules == null ? false : bimRules.Value == null ? false : bimRules.Value.nl_NL == null ? false : true)
        {
            // Replaces the literal text "/u00a0" with a space and removes upper- and lower-case p
            // tags. It then URL-decodes and finally HTML-decodes. For example,
            // "<p>a%20b&amp;c</p>" becomes "a b&c". URL decoding also turns "+" into a space.
            res.Rule = WebUtility.HtmlDecode(WebUtility.UrlDecode(bimRules.Value.nl_NL.Replace("/u00a0", " ").Replace("<p>","").Replace("</p>", "").Replace("<P>", "").Replace("</P>", "")));
        }

        return res;
    }

    /// <summary>
    /// Returns null for an empty attribute list, which is how ParseOutFrames drops absent frames.
    /// Otherwise it fills sides, insulation and profiles on one new frame. These three steps read
    /// the same list and do not depend on each other.
    /// </summary>
    private static IGarririaFrame GenerateFrame(this List<IAttribute4FL> attributes, Func<string, IAttribute4FL[],
                IMaterial4FL> materialFetcher)
    {
        if (attributes.Count() == 0)
        {
            return null;
        }

        IGarririaFrame res = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IGarririaFrame>();

        res.AddSides(attributes, materialFetcher);

        res.Insulation = attributes.GenerateInsulation(materialFetcher);

        res.AddProfiles(attributes, materialFetcher);

        return res;
    }

    private static void AddProfiles(this IGarririaFrame frame, List<IAttribute4FL> attributes, Func<string, IAttribute4FL[],
                IMaterial4FL> materialFetcher)
    {
        // The list holds one frame's attributes, so passing all three frame ids finds whichever
        // one is present.
        IAttribute4FL regel = attributes.GetAttribute(FLAttribute.REGEL_FRAME_1, FLAttribute.REGEL_FRAME_2, FLAttribute.REGEL_FRAME_3);
        IAttribute4FL stijl = attributes.GetAttribute(FLAttribute.STIJL_FRAME_1, FLAttribute.STIJL_FRAME_2, FLAttribute.STIJL_FRAME_3);

        // A profile is built only when the attribute exists and has non-blank Dutch text.
        // Otherwise the frame's profile keeps its factory value.
        if(regel != null ? regel.Value != null ? !string.IsNullOrWhiteSpace(regel.Value.nl_NL) : false : false)
        {
            frame.HorizontalProfile = GenerateProfile(regel, materialFetcher);
        }

        if(stijl != null ? stijl.Value != null ? !string.IsNullOrWhiteSpace(stijl.Value.nl_NL) : false : false)
        {
            frame.VerticalProfile = GenerateProfile(stijl, materialFetcher);
        }
    }

    /// <summary>
    /// The profile's Type and MaterialId are the Dutch text of the attribute, and the material is
    /// requested with no extra attributes. With a material present, the thickness comes from its
    /// Inside_dimensions_BIM value, parsed in Dutch format, so "45,5" gives 45.5. NumberStyles.Any
    /// also accepts signs, spaces, group separators and currency symbols.
    /// </summary>
    private static IGarririaProfile GenerateProfile(IAttribute4FL attribute, Func<string, IAttribute4FL[],
                IMaterial4FL> materialFetcher)
    {
        IGarririaProfile profile = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IGarririaProfile>();

        profile.Type = attribute.Value.nl_NL;

        IMaterial4FL material = materialFetcher.Invoke(profile.Type, null);

        if(material == null)
        {
            // When the catalogue has no material for this profile, 50 is used as the thickness.
            // The material is then looked up a second time below, and the profile stays without
            // one.
            profile.Thickness = 50;

        }else
        {
            IAttribute4FL inside = material.AllAttributes.GetAttribute(FLAttribute.Inside_dimensions_BIM);

            // A material that lacks Inside_dimensions_BIM, or has it with a null Value, stops the
            // whole conversion with an ArgumentException.
            if(inside == null ? true : inside.Value == null)
            {
                throw new ArgumentException("Profile without thickness : profile " + profile.Type);
            }

            double parsed;
            if (!double.TryParse(inside.Value.nl_NL, NumberStyles.Any, nl_NL, out parsed))
            {
                throw new ArgumentException("Cannot convert value " + inside.Value.nl_NL + " into a thickness for profile " + profile.Type);
            }

            profile.Thickness = parsed;
        }      

        profile.MaterialId = profile.Type;
        profile.Material = materialFetcher.Invoke(profile.Type, null)?.ToMaterial();
        return profile;
    }

    /// <summary>
    /// Returns null unless both the thickness and type attributes exist with a Value. The density
    /// attribute is optional.
    /// </summary>
    private static IGarririaInsulation GenerateInsulation(this List<IAttribute4FL> attributes, Func<string, IAttribute4FL[],
                IMaterial4FL> materialFetcher)
    {
        IAttribute4FL dikte = attributes.GetAttribute(FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_1_DIKTE,
                                                            FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_2_DIKTE,
                                                            FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_3_DIKTE);

        IAttribute4FL type = attributes.GetAttribute(FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_1_TYPE,
                                                            FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_2_TYPE,
                                                            FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_3_TYPE);

        IAttribute4FL massa = attributes.GetAttribute(FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_1_MASSADICHTHEID,
                                                            FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_2_MASSADICHTHEID,
                                                            FLAttribute.AKOESTISCHE_ISOLATIE_FRAME_3_MASSADICHTHEID);



        if(dikte?.Value == null || type?.Value == null)
        {
            return null;
        }

        IGarririaInsulation res = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IGarririaInsulation>();

        double parsed;
        // Unparsable thickness text throws ArgumentException instead of skipping the insulation.
        if(!double.TryParse(dikte.Value.nl_NL, NumberStyles.Any, nl_NL, out parsed))
        {
            throw new ArgumentException("Failed to convert value " + dikte.Value.nl_NL + " into a number");
        }

        res.Thickness = parsed;

        // The density attribute is passed as the only element of the array and is null when the
        // frame has none. The material lookup uses the insulation type name.
        res.Material = materialFetcher.Invoke(type.Value.nl_NL, new IAttribute4FL[] { massa }).ToMaterial();
        res.Type = type.Value.nl_NL;
     
        return res;
    }

    /// <summary>
    /// Board layer 1 goes to ExtriorSide and layers 2 to 4 go to Side2 to Side4. Each side is null
    /// when its layer's type or thickness is missing.
    /// </summary>
    private static void AddSides(this IGarririaFrame res, List<IAttribute4FL> attributes, Func<string, IAttribute4FL[],
                IMaterial4FL> materialFetcher)
    {
        res.ExtriorSide = GenerateBoard(attributes, 1, materialFetcher);
        res.Side2 = GenerateBoard(attributes, 2, materialFetcher);
        res.Side3 = GenerateBoard(attributes, 3, materialFetcher);
        res.Side4 = GenerateBoard(attributes, 4, materialFetcher);
    }

    /// <summary>
    /// plaatnummer picks which layer's type and thickness lists to search. Any number outside 1 to
    /// 4 returns null.
    /// </summary>
    private static IGarririaSide? GenerateBoard(List<IAttribute4FL> attributes, int plaatnummer, Func<string, IAttribute4FL[],
                IMaterial4FL> materialFetcher)
    {
        IAttribute4FL type;
        IAttribute4FL dikte;

        switch (plaatnummer)
        {
            case 1:
                type = attributes.FirstOrDefault((X) => { return Plaat1_Type.Any(Z => string.Equals(X.Id, Z.ToString(), StringComparison.OrdinalIgnoreCase)); });
                dikte = attributes.FirstOrDefault((X) => { return Plaat1_Dikte.Any(Z => string.Equals(X.Id, Z.ToString(), StringComparison.OrdinalIgnoreCase)); });
                break;
            case 2:
                type = attributes.FirstOrDefault((X) => { return Plaat2_Type.Any(Z => string.Equals(X.Id, Z.ToString(), StringComparison.OrdinalIgnoreCase)); });
                dikte = attributes.FirstOrDefault((X) => { return Plaat2_Dikte.Any(Z => string.Equals(X.Id, Z.ToString(), StringComparison.OrdinalIgnoreCase)); });
                break;
            case 3:
                type = attributes.FirstOrDefault((X) => { return Plaat3_Type.Any(Z => string.Equals(X.Id, Z.ToString(), StringComparison.OrdinalIgnoreCase)); });
                dikte = attributes.FirstOrDefault((X) => { return Plaat3_Dikte.Any(Z => string.Equals(X.Id, Z.ToString(), StringComparison.OrdinalIgnoreCase)); });
                break;
            case 4:
                type = attributes.FirstOrDefault((X) => { return Plaat4_Type.Any(Z => string.Equals(X.Id, Z.ToString(), StringComparison.OrdinalIgnoreCase)); });
                dikte = attributes.FirstOrDefault((X) => { return Plaat4_Dikte.Any(Z => string.Equals(X.Id, Z.ToString(), StringComparison.OrdinalIgnoreCase)); });
                break;
            default: return null;
        }

        // Both the type and the thickness must exist with a Value. A layer with only one of them
        // yields no side.
        if(type == null || dikte == null || (type.Value == null || dikte.Value == null))
        {
            return null;
        }

        IGarririaSide res = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IGarririaSide>();

        res.MaterialId = type.Value.nl_NL;
        // The material is requested by the board type name with no extra attributes. MaterialId
        // keeps that name even though Material is derived from the fetched record.
        res.Material = materialFetcher.Invoke(type.Value.nl_NL, null).ToMaterial();
        // Dutch parse, for example "12,5" gives 12.5. Text it cannot parse throws a
        // FormatException.
        res.Thickness = double.Parse(dikte.Value.nl_NL, nl_NL);

        return res;
    }


    /// <summary>
    /// The ID is the trade mark and the brand name joined by a space, then trimmed. If the trade
    /// mark value is null and the brand is "X", " X" becomes "X". First throws
    /// InvalidOperationException when either general attribute is absent. Name repeats the ID.
    /// </summary>
    public static IGarririaMaterial ToMaterial(this IMaterial4FL mat)
    {
        IGarririaMaterial res = ServiceLocator.Instance.GetInstance<IConcreteFactory>().FactoryCreateNew<IGarririaMaterial>();
        res.ID = mat.GeneralAttributes.First(X => X.Id == "ZBN_TRADE_MARK").Value?.nl_NL + ' ' + mat.GeneralAttributes.First(X => X.Id == "ZBN_BRANDNAME").Value?.nl_NL;
        res.ID = res.ID.Trim();
        res.TimeStamp = mat.TimeStamp;
        res.Name = res.ID.Trim();


        // RGB is searched only in the property sets, while the properties below use AllAttributes.
        IAttribute4FL attribuut = mat.PropertySets.SelectMany(X => X.Attributes).GetAttribute(FLAttribute.RGB);

        if(attribuut != null && !string.IsNullOrWhiteSpace(attribuut.Value.nl_NL))
        {
            // The first character is dropped and the rest is read as hexadecimal. For example,
            // "#FF8000" gives "FF8000", which is 16744448.
            res.RGB = int.Parse(attribuut.Value.nl_NL.Substring(1,attribuut.Value.nl_NL.Length -1), System.Globalization.NumberStyles.HexNumber);
        }

        res.Properties = mat.AllAttributes.AttributesToProperties();

        return res;
    }

    /// <summary>
    /// Makes one pass per language (Dutch, French, English) over the same attributes. An attribute
    /// produces a property for each language in which both its name and value are non-blank. The
    /// LOD list is fetched once per call and shared by all three passes.
    /// </summary>
    private static List<IGarririaProperty> AttributesToProperties(this IEnumerable<IAttribute4FL> attributes)
    {
        List<ILOD> LODS = ServiceLocator.Instance.GetInstance<Model.SystemConstants.ILodProvider>().GetAvailableLODs().ToList();
        IConcreteFactory atrFact = ServiceLocator.Instance.GetInstance<IConcreteFactory>();
        // Attributes with a null Name or Value are skipped before their language text is read.
        List<IGarririaProperty> atrsNL = attributes.Where(X => X.Name != null)
                                            .Where(X => X.Value != null)
                                            .Where(X => !string.IsNullOrWhiteSpace(X.Name.nl_NL))
                                            .Where(X => !string.IsNullOrWhiteSpace(X.Value.nl_NL))
                                            .Select(X =>
                                            {
                                                IGarririaProperty atr = atrFact.FactoryCreateNew<IGarririaProperty>();
                                                atr.DataType = X.DataType;
                                                atr.Code = X.Id;
                                                atr.Lang = "nl_NL";
                                                atr.Unit = X.Unit;

                                                atr.Label = X.Name.nl_NL;

                                                if (string.IsNullOrWhiteSpace(X.Lod) == false)
                                                {
                                                    // Lod is parsed with int.Parse, so non-numeric text
                                                    // throws a FormatException. A number with no
                                                    // matching LodNumber leaves LOD null.
                                                    atr.LOD = LODS.FirstOrDefault(Z => Z.LodNumber == int.Parse(X.Lod));
                                                }

                                                // Only the value is trimmed. The label keeps the
                                                // name's Dutch text as it is.
                                                atr.Value = X.Value.nl_NL.Trim();

                                                return atr;
                                            })
                                            .ToList();

        // Same steps as the Dutch pass, reading the fr_FR texts and tagging the property "fr_FR".
        List<IGarririaProperty> atrsFR = attributes.Where(X => X.Name != null)
                                       .Where(X => X.Value != null)
                                       .Where(X => !string.IsNullOrWhiteSpace(X.Name.fr_FR))
                                       .Where(X => !string.IsNullOrWhiteSpace(X.Value.fr_FR))
                                       .Select(X =>
                                       {
                                           IGarririaProperty atr = atrFact.FactoryCreateNew<IGarririaProperty>();
                                           atr.DataType = X.DataType;
                                           atr.Code = X.Id;
                                           atr.Lang = "fr_FR";
                                           atr.Unit = X.Unit;
                                           atr.Label = X.Name.fr_FR;

                                           if (string.IsNullOrWhiteSpace(X.Lod) == false)
                                           {
                                               atr.LOD = LODS.FirstOrDefault(Z => Z.LodNumber == int.Parse(X.Lod));
                                           }
                                           atr.Value = X.Value.fr_FR.Trim();

                                           return atr;
                                       })
                                       .ToList();

        // Same steps again for en_US.
        List <IGarririaProperty> atrsEN = attributes.Where(X => X.Name != null)
                                            .Where(X => X.Value != null)
                                            .Where(X => !string.IsNullOrWhiteSpace(X.Name.en_US))
                                            .Where(X => !string.IsNullOrWhiteSpace(X.Value.en_US))
                                            .Select(X =>
                                            {
                                                IGarririaProperty atr = atrFact.FactoryCreateNew<IGarririaProperty>();
                                                atr.DataType = X.DataType;
                                                atr.Code = X.Id;
                                                atr.Lang = "en_US";
                                                atr.Unit = X.Unit;
                                                atr.Label = X.Name.en_US;

                                                if (string.IsNullOrWhiteSpace(X.Lod) == false)
                                                {
                                                    atr.LOD = LODS.FirstOrDefault(Z => Z.LodNumber == int.Parse(X.Lod));
                                                }
                                                atr.Value = X.Value.en_US.Trim();

                                                return atr;
                                            })
                                            .ToList();
   
        // The returned order is Dutch, French, English.
        return atrsNL.Concat(atrsFR).Concat(atrsEN).ToList();
    }

    /// <summary>
    /// Compares the attribute id with the enum names of the chosen frame list, ignoring case. Any
    /// frame index other than 1, 2 or 3 returns false.
    /// </summary>
    private static bool IsFrameAttribute(this string atr, int frameindex)
    {
        switch (frameindex)
        {
            case 1: return Frame1_Attributes.Select(X => X.ToString()).Any(X => string.Equals(X, atr, StringComparison.OrdinalIgnoreCase));
            case 2: return Frame2_Attributes.Select(X => X.ToString()).Any(X => string.Equals(X, atr, StringComparison.OrdinalIgnoreCase));
            case 3: return Frame3_Attributes.Select(X => X.ToString()).Any(X => string.Equals(X, atr, StringComparison.OrdinalIgnoreCase));
        }

        return false;
    }

    /// <summary>
    /// Splits the attributes into three disjoint per-frame lists and builds a frame from each.
    /// Because this is an iterator, all three frames are built on the first MoveNext, before
    /// anything is yielded.
    /// </summary>
    private static IEnumerable<IGarririaFrame> ParseOutFrames(this List<IAttribute4FL> attributes, Func<string, IAttribute4FL[], IMaterial4FL> materialMapper)
    {
        List<IAttribute4FL> attsFrame1 = attributes.Where(X => X.Id.IsFrameAttribute(1)).ToList();
        List<IAttribute4FL> attsFrame2 = attributes.Where(X => X.Id.IsFrameAttribute(2)).ToList();
        List<IAttribute4FL> attsFrame3 = attributes.Where(X => X.Id.IsFrameAttribute(3)).ToList();


        IGarririaFrame fr1Res = attsFrame1.GenerateFrame(materialMapper);
        IGarririaFrame fr2Res = attsFrame2.GenerateFrame(materialMapper);
        IGarririaFrame fr3Res = attsFrame3.GenerateFrame(materialMapper);

        // Frames are yielded in the order 1, 3, 2, and null frames are skipped.
        if(fr1Res != null)
        {
            yield return fr1Res;
        }

        if(fr3Res != null)
        {
            yield return fr3Res;
        }        
        
        if(fr2Res != null)
        {
            yield return fr2Res;
        }
    }

    /// <summary>
    /// Returns the first attribute, in source order, whose Id matches any of the given enum names,
    /// ignoring case. The order of the attributes decides the result, not the order of the
    /// arguments. It returns null when none match. An explicit null params array is accepted and
    /// only atr1 is used.
    /// </summary>
    internal static IAttribute4FL GetAttribute(this IEnumerable<IAttribute4FL> attributes, FLAttribute atr1, params FLAttribute[] atrx)
    {
        List<FLAttribute> atrs = new List<FLAttribute>() { atr1 };

        if(atrx != null)
        {
            atrs.AddRange(atrx);
        }

        return attributes.FirstOrDefault(X => atrs.Any(Z => string.Equals(Z.ToString(), X.Id, StringComparison.OrdinalIgnoreCase)));
    }
}
