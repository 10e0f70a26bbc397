/*
 * Turns an IGarririaSystem into the layer stack of a Revit host type (wall, ceiling or floor) and
 * writes that stack to the type. The public entry point looks up the type and builds abstract
 * MdlLayer lists through GenerateLayerDetail, whose per-category builders put together boards,
 * profiles, insulation and air gaps frame by frame. GenerateLayer then turns those lists into
 * CompoundStructureLayer objects, with millimetre widths converted to Revit internal units and
 * materials taken from IMaterialLib. SetCoreBoundaryAndLayerFunctions marks the outer finish runs
 * as shells before the structure is set on the type. Finally the LOD parameters are ensured, and
 * the current LOD number and the system serialized as JSON are stored in the type's extensible
 * storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition;
using Garriria.RevitPlugin.Model.GarririaApiDefinitions.GarririaDefinition.Json;
using Garriria.RevitPlugin.Model.Materials;
using Garriria.RevitPlugin.Model.SystemConstants;
using Garriria.RevitPlugin.Model.Types.model;
using Garriria.RevitPlugin.Utils.ExtStorage;
using Serilog;
using Serilog.Events;

namespace Garriria.RevitPlugin.Model.Types
{
    internal static class TypeLogic
    {
        /// <summary>
        /// Returns the id of the updated type, or -1 when the id names no ElementType. The layer
        /// list is built for the category that IGarririaSystemToTargetElementType gives the system,
        /// while shells are set by the Revit type's own category. The document is changed here
        /// without a transaction of its own, so the caller must hold one open, as Revit requires
        /// for such changes.
        /// </summary>
        public static Int32 LinkGarririaSystemToRevitTypeAndReturnTypeId(this IGarririaSystem system, Int32 revitTypeId, ILOD lod, Document doc)
        {
            var revitType = doc.GetElement(new ElementId(revitTypeId)) as ElementType;
            if (revitType == null)
            {
                return -1;
            }
            // The host type check comes first, so a type that has no layers (a door type, say)
            // returns -1 before its category is read.
            if ((revitType as HostObjAttributes) == null)
            {
                return -1;
            }
            // Layer order matters here: SetCoreBoundaryAndLayerFunctions reads runs of Finish1
            // layers from both ends of the list that GenerateLayer produces.
            var compoundStructure = SetCoreBoundaryAndLayerFunctions(system.GenerateLayer(lod, revitType, doc), ((BuiltInCategory)revitType.Category.Id.IntegerValue), doc);

            (revitType as HostObjAttributes).SetCompoundStructure(compoundStructure);

            // Storage is attached only when IsExtended reports it absent, and is then overwritten
            // with the current LOD number and the serialized system, so it reflects the latest
            // call.
            ParameterLogic.EnsureParametersForLOD(system, lod, revitType, doc);
            if (!revitType.IsExtended<GarririaElementStorage>())
            {
                revitType.Extend<GarririaElementStorage>();
               
            }
            var serializer = ServiceLocator.Instance.GetInstance<IGarririaSystemAndMaterialJsonSerializer>();
            var json = serializer.SerializeToString(system, default);
            revitType.UpdateExtend(new GarririaElementStorage
            {
                CurrentLOD = lod.LodNumber,
                JsonObject = json
            }
            );
           
            return revitType.Id.IntegerValue;
        }



        /// <summary>
        /// Where insulation goes in a profile layer: Inbetween splits the profile into two partial
        /// layers around the insulation, and None keeps the profile as one layer.
        /// </summary>
        private enum InsulationPosition
        {
            Inbetween,
            None
        }
        

        /// <summary>
        /// Builds the abstract layer list for a category. An LOD that does not generate frames gets
        /// a single summary layer as thick as the whole system, whatever the category. Otherwise
        /// walls, ceilings and floors each have their own builder, and any other category throws
        /// NotImplementedException.
        /// </summary>
        public static List<MdlLayer> GenerateLayerDetail(this IGarririaSystem system, ILOD lod, BuiltInCategory category)
        {
            if (!lod.GeneratesFrames)
            {
                return new List<MdlLayer>
                {
                    new MdlLayer
                    {
                        LayerType = MdlLayerType.System,
                        PseudoMaterialType = MaterialLib_PseudoTypes.GARRIRIA_SummarySystem,
                        Name = "Summary System",
                        thickness = system.Width
                    }
                };
            }

            switch (category)
            {
                case BuiltInCategory.OST_Walls:
                    return GenerateLayerDetailForWalls_Abstract(system, lod);
                case BuiltInCategory.OST_Ceilings:
                    return GenerateLayerDetailForCeilings_Abstract(system, lod);
                case BuiltInCategory.OST_Floors:
                    return GenerateLayerDetailForFloors_Abstract(system, lod);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Converts the abstract layers into Revit layers in the same order. Plates become Finish1,
        /// which is what shell detection looks for later. Insulation and air both become
        /// Insulation, and profiles, partial profiles and any other type become Structure.
        /// </summary>
        private static List<CompoundStructureLayer> GenerateLayer(this IGarririaSystem system, ILOD lod,
            ElementType elementType, Document doc)
        {
            var category = ServiceLocator.Instance.Resolve<IGarririaSystemToTargetElementType>()
                .TranslateCategory(system);
            var layersInfo = GenerateLayerDetail(system, lod, category);

            var materialCache = ServiceLocator.Instance.GetInstance<IMaterialLib>();
            var layerCollection = new List<CompoundStructureLayer>();
            foreach (var layerInfo in layersInfo)
            {
                MaterialFunctionAssignment function;
                switch (layerInfo.LayerType)
                {
                    case MdlLayerType.Plate:
                        function = MaterialFunctionAssignment.Finish1;
                        break;
                    case MdlLayerType.Insulation:
                        function = MaterialFunctionAssignment.Insulation;
                        break;
                    case MdlLayerType.Air:
                        function = MaterialFunctionAssignment.Insulation;
                        break;
                    case MdlLayerType.PartialProfile:
                    case MdlLayerType.Profile:
                        function = MaterialFunctionAssignment.Structure;
                        break;
                    default:
                        function = MaterialFunctionAssignment.Structure;
                        break;
                }

                // Thicknesses are held in millimetres, but Revit layers take internal units
                // (feet), so 12.5 mm becomes about 0.041.
                var width = UnitUtils.ConvertToInternalUnits(layerInfo.thickness, UnitTypeId.Millimeters);
                // Layers carrying a pseudo material type (summaries, air, partial profiles) get a
                // shared placeholder material. Only layers left at None use their own
                // IGarririaMaterial.
                if (layerInfo.PseudoMaterialType == MaterialLib_PseudoTypes.None)
                {
                    layerCollection.Add(new CompoundStructureLayer(width, function,
                        materialCache.EnsureMaterial(layerInfo.Material, doc)));
                }
                else
                {
                        layerCollection.Add(new CompoundStructureLayer(width, function,
                        materialCache.EnsureMaterial(layerInfo.PseudoMaterialType, doc)));
                }
            }

            return layerCollection;
        }



        /// <summary>
        /// Lazily yields the board layers of one frame. With exteriorTo4 true, sides run from
        /// ExtriorSide to Side4; with false the order is reversed, so boards on the far side of a
        /// frame come out mirrored. An empty frame yields nothing.
        /// </summary>
        private static IEnumerable<MdlLayer> AddBoards(IGarririaFrame frame, ILOD lod, bool exteriorTo4 = false)
        {
            if (!frame.IsEmpty)
            {
                if (lod.GeneratesPlateDetail)
                {
                    // Missing sides are skipped, so a frame with only ExtriorSide and Side3 yields
                    // two plates.
                    var sides = new List<IGarririaSide>();
                    if (exteriorTo4)//outside
                    {
                        if (frame.ExtriorSide != null)
                        {
                            sides.Add(frame.ExtriorSide);
                        }

                        if (frame.Side2 != null)
                        {
                            sides.Add(frame.Side2);
                        }

                        if (frame.Side3 != null)
                        {
                            sides.Add(frame.Side3);
                        }

                        if (frame.Side4 != null)
                        {
                            sides.Add(frame.Side4);
                        }
                    }
                    else //inside
                    {
                        if (frame.Side4 != null)
                        {
                            sides.Add(frame.Side4);
                        }

                        if (frame.Side3 != null)
                        {
                            sides.Add(frame.Side3);
                        }

                        if (frame.Side2 != null)
                        {
                            sides.Add(frame.Side2);
                        }

                        if (frame.ExtriorSide != null)
                        {
                            sides.Add(frame.ExtriorSide);
                        }
                    }


                    foreach (var side in sides)
                    {
                        yield return new MdlLayer
                        {
                            LayerType = MdlLayerType.Plate, Material = side.Material, Name = side.Material.Name,
                            thickness = side.Thickness
                        };
                    }
                }
                else
                {
                    // Without plate detail, the sides collapse into one summary board: sides of
                    // 12.5 and 15 mm give one 27.5 mm layer. If every side is missing, the sum is
                    // 0 and no layer is yielded. With neither plate detail nor frames, no boards
                    // are yielded.
                    if (lod.GeneratesFrames)
                    {
                        var thickness = frame.ExtriorSide == null ? 0 : frame.ExtriorSide.Thickness;
                        thickness += frame.Side2 == null ? 0 : frame.Side2.Thickness;
                        thickness += frame.Side3 == null ? 0 : frame.Side3.Thickness;
                        thickness += frame.Side4 == null ? 0 : frame.Side4.Thickness;
                        if (thickness > 0)
                        {
                            yield return new MdlLayer
                            {
                                LayerType = MdlLayerType.Plate,
                                PseudoMaterialType = MaterialLib_PseudoTypes.GARRIRIA_SummaryBoard,
                                Name = "Summary Board",
                                thickness = thickness
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields the profile layers of one frame, with any insulation placed inside the profile.
        /// Nothing is yielded for an empty frame or for one with neither a horizontal nor a
        /// vertical profile.
        /// </summary>
        private static IEnumerable<MdlLayer> AddProfile(IGarririaFrame frame, ILOD lod)
        {
            if (!frame.IsEmpty)
            {
                if (frame.HorizontalProfile != null || frame.VerticalProfile != null)
                {
                    // Insulation is split into the profile only when the LOD generates both
                    // insulation and plate detail.
                    var insulationPos = lod.GeneratesInsulation
                        ? InsulationPosition.Inbetween
                        : InsulationPosition.None;
                    if (!lod.GeneratesPlateDetail)
                    {
                        insulationPos = InsulationPosition.None;
                    }
                    
                    // The vertical profile wins when both are present; at this point at least one
                    // of them is non-null.
                    var profile = frame.VerticalProfile ?? frame.HorizontalProfile;
                    var profileThickness = profile == null ? 0.0 : profile.Thickness;

                    // Single-layer path, taken when insulation is not split in or the frame has no
                    // insulation.
                    if (insulationPos ==InsulationPosition.None || frame.Insulation == null)
                    {
                        if (!lod.GeneratesPlateDetail)
                        {
                            yield return new MdlLayer
                            {
                                LayerType = MdlLayerType.Profile,
                                PseudoMaterialType = MaterialLib_PseudoTypes.GARRIRIA_SummaryFrame,
                                Name = "Summary Frame",
                                thickness = profile.Thickness
                            };
                        }
                        else if (lod.AddInsulationNameToFrame&& frame.Insulation!= null)
                        {
                                // With this option on, the profile material is cloned under an id
                                // and name that carry the insulation. For example, id P1 with 99.6
                                // mm of insulation material I2 gives P1_100_I2__. The trailing
                                // double underscore marks an already suffixed material, so a
                                // material passed in again keeps its id and name.
                                var mat = profile.Material;
                            if (!profile.Material.ID.EndsWith("__"))
                            {
                                mat = profile.Material.Clone() as IGarririaMaterial;
                                mat.ID = $"{mat.ID}_{Math.Round(frame.Insulation.Thickness, 0)}_{frame.Insulation.Material.ID}__";
                                mat.Name = $"{profile.Material.Name} - {Math.Round(frame.Insulation.Thickness,0)} mm {frame.Insulation.Material.Name}";
                            }
                            
                            yield return new MdlLayer
                            {
                                LayerType = MdlLayerType.Profile,
                                Material = mat, Name = mat.Name,
                                thickness = profile.Thickness
                            };
                        }

                        else
                        {
                            yield return new MdlLayer
                            {
                                LayerType = MdlLayerType.Profile,
                                Material = profile.Material, Name = profile.Material.Name,
                                thickness = profile.Thickness
                            };
                        }
                    }
                    else
                    {
                        // Split path: the insulation sits in the middle and the rest of the
                        // profile is halved around it, so a 100 mm profile with 60 mm insulation
                        // gives 20, 60, 20. When the insulation is as thick as the profile or
                        // thicker, the half is 0 or less and only the insulation layer is yielded.
                        if (profileThickness > 0)
                        {
                            profileThickness -= frame.Insulation.Thickness;
                            profileThickness /= 2;
                        }

                        if (profileThickness > 0)
                        {
                            yield return new MdlLayer
                            {
                                LayerType = MdlLayerType.PartialProfile,
                                PseudoMaterialType = MaterialLib_PseudoTypes.GARRIRIA_Profile,
                                Name = "Partial Profile",
                                thickness = profileThickness
                            };
                        }

                        yield return new MdlLayer
                        {
                            LayerType = MdlLayerType.Insulation, Material = frame.Insulation.Material,
                            Name = frame.Insulation.Material.Name, thickness = frame.Insulation.Thickness
                        };

                        if (profileThickness > 0)
                        {
                            yield return new MdlLayer
                            {
                                LayerType = MdlLayerType.PartialProfile,
                                PseudoMaterialType = MaterialLib_PseudoTypes.GARRIRIA_Profile,
                                Name = "Partial Profile",
                                thickness = profileThickness
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shares whatever thickness the non-air layers leave of the total width equally among the
        /// air layers. The layers are changed in place and the same list is returned. For example,
        /// a width of 200 with 150 of other layers and two air layers gives 25 each. When the share
        /// is 0.1 or less, the air layers keep the thickness they had, and callers then drop layers
        /// that have no thickness.
        /// </summary>
        private static List<MdlLayer> SetAirGapThicknessOnLayers(Double thickness, List<MdlLayer> layers)
        {
            if (!layers.Any(z => z.LayerType == MdlLayerType.Air))
            {
                return layers;
            }

            var sumThickness = layers.Where(x => x.LayerType != MdlLayerType.Air).Sum(X => X.thickness);
            var airThickness = (thickness - sumThickness) / (layers.Where(z => z.LayerType == MdlLayerType.Air).Count());
            if (airThickness <= 0.1)
            {
                return layers;
            }

            layers.Where(z => z.LayerType == MdlLayerType.Air).ToList().ForEach(z => { z.thickness = airThickness; });

            return layers;
        }

        /// <summary>
        /// Wall layers run from the exterior. Frame 0 gives its boards from ExtriorSide inward,
        /// then its profile. Each further frame adds an air gap when it is not empty, then its
        /// profile, then its boards mirrored. After the air gaps are sized, layers with no
        /// thickness are removed and the rest are numbered from 0.
        /// </summary>
        private static List<MdlLayer> GenerateLayerDetailForWalls_Abstract(IGarririaSystem system, ILOD lod)
        {
            var result = new List<MdlLayer>();
            for (var frameIndex = 0; frameIndex < system.Frames.Count(); frameIndex++)
            {
                if (frameIndex == 0)
                {
                    result.AddRange(AddBoards(system.Frames[frameIndex], lod, true));
                    result.AddRange(AddProfile(system.Frames[frameIndex], lod));
                }
                else
                {
                    if (!system.Frames[frameIndex].IsEmpty)
                    {
                        result.Add(new MdlLayer
                        {
                            LayerType = MdlLayerType.Air,
                            PseudoMaterialType = MaterialLib_PseudoTypes.GARRIRIA_Air
                        });
                    }

                    result.AddRange(AddProfile(system.Frames[frameIndex], lod));
                    result.AddRange(AddBoards(system.Frames[frameIndex], lod));
                }
            }

            result = SetAirGapThicknessOnLayers(system.Width, result);
            // Filtering after the air gaps are sized also drops any air gap that found no room,
            // along with boards or profiles that have no thickness.
            result = result.Where(x => x.thickness > 0).ToList();

            var counter = 0;
            result.ForEach(x => { x.index = counter++; });

            // A stack made only of plates is relabelled Profile throughout, so none of it becomes
            // a Finish1 shell. This also applies to an empty list, since All is true for it.
            if (result.All(z => z.LayerType == MdlLayerType.Plate))
            {
                result.ForEach(z => z.LayerType = MdlLayerType.Profile);
                return result;
            }

            // Plates between the first and last non-plate layers become Profile, so only the
            // outermost plate run on each face stays Plate and later becomes a Finish1 shell. For
            // example, Plate, Plate, Profile, Air, Plate, Profile, Plate ends as Plate, Plate,
            // Profile, Air, Profile, Profile, Plate.
            var first = result.FirstOrDefault(z => z.LayerType != MdlLayerType.Plate);
            var last = result.AsEnumerable().Reverse().FirstOrDefault(z => z.LayerType != MdlLayerType.Plate);

            var reachedFirst = false;
            foreach (var x in result)
            {
                if (x == first)
                {
                    reachedFirst = true;
                }

                if (reachedFirst && x.LayerType == MdlLayerType.Plate)
                {
                    x.LayerType = MdlLayerType.Profile;
                }

                if (x == last)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Ceiling layers begin with one air gap, sized to fill what the frames leave of the system
        /// width. It is followed, for each non-empty frame, by that frame's profile and then its
        /// boards listed from Side4 to ExtriorSide.
        /// </summary>
        private static List<MdlLayer> GenerateLayerDetailForCeilings_Abstract(IGarririaSystem system, ILOD lod)
        {
            var result = new List<MdlLayer>();
            

            result.Add(new MdlLayer
            {
                LayerType = MdlLayerType.Air,
                PseudoMaterialType = MaterialLib_PseudoTypes.GARRIRIA_Air
            });


            for (var frameIndex = 0; frameIndex < system.Frames.Count(); frameIndex++)
            {
                if (!system.Frames[frameIndex].IsEmpty)
                {
                    result.AddRange(AddProfile(system.Frames[frameIndex], lod));
                    result.AddRange(AddBoards(system.Frames[frameIndex], lod));
                }
            }

            result = SetAirGapThicknessOnLayers(system.Width, result);

            var counter = 0;
            result = result.Where(x => x.thickness > 0).ToList();
            result.ForEach(x => { x.index = counter++; });
            if (result.All(z => z.LayerType == MdlLayerType.Plate))
            {
                result.ForEach(z => z.LayerType = MdlLayerType.Profile);
                return result;
            }

            // Every plate before the last non-plate layer becomes Profile, so only the trailing
            // plate run stays Plate. The leading air gap counts as a non-plate layer here.
            var last = result.AsEnumerable().Reverse().FirstOrDefault(z => z.LayerType != MdlLayerType.Plate);

            var reachedLast = false;
            foreach (var x in result)
            {
                if (x == last)
                {
                    reachedLast = true;
                }

                if (!reachedLast && x.LayerType == MdlLayerType.Plate)
                {
                    x.LayerType = MdlLayerType.Profile;
                }
            }

            return result;
        }

        /// <summary>
        /// Floor layers: for each non-empty frame, its boards from ExtriorSide to Side4, then its
        /// profile. No air gap is added, so the system width plays no part here.
        /// </summary>
        private static List<MdlLayer> GenerateLayerDetailForFloors_Abstract(IGarririaSystem system, ILOD lod)
        {
            var result = new List<MdlLayer>();
            for (var frameIndex = 0; frameIndex < system.Frames.Count(); frameIndex++)
            {
                if (!system.Frames[frameIndex].IsEmpty)
                {
                    result.AddRange(AddBoards(system.Frames[frameIndex], lod, true));
                    result.AddRange(AddProfile(system.Frames[frameIndex], lod));
                }
            }

            var counter = 0;
            result = result.Where(x => x.thickness > 0).ToList();
            result.ForEach(x => { x.index = counter++; });
            
            if (result.All(z => z.LayerType == MdlLayerType.Plate))
            {
                result.ForEach(z => z.LayerType = MdlLayerType.Profile);
                return result;
            }

            // From the first non-plate layer onward, every plate becomes Profile, so only the
            // leading plate run stays Plate. For example, Plate, Profile, Plate, Profile becomes
            // Plate, Profile, Profile, Profile.
            var first = result.FirstOrDefault(z => z.LayerType != MdlLayerType.Plate);

            var reachedFirst = false;
            foreach (var x in result)
            {
                if (x == first)
                {
                    reachedFirst = true;
                }

                if (reachedFirst && x.LayerType == MdlLayerType.Plate)
                {
                    x.LayerType = MdlLayerType.Profile;
                }
            }

            return result;
        }

        /// <summary>
        /// Wraps the Revit layers in a CompoundStructure and sets shells from the runs of Finish1
        /// layers at its ends. Walls get exterior and interior shells, ceilings get one exterior
        /// shell from the trailing run, floors get a plain structure, and any other category throws
        /// NotImplementedException.
        /// </summary>
        private static CompoundStructure SetCoreBoundaryAndLayerFunctions(
            List<CompoundStructureLayer> layers, BuiltInCategory category, Document doc)
        {
            var materialCache = ServiceLocator.Instance.GetInstance<IMaterialLib>();

            var summaryFrame = materialCache.GetMaterialId(MaterialLib_PseudoTypes.GARRIRIA_SummaryFrame, doc);
            var profile = materialCache.GetMaterialId(MaterialLib_PseudoTypes.GARRIRIA_Profile, doc);
            
            

            switch (category)
            {
                case BuiltInCategory.OST_Walls:
                {
                    // The two runs overlap when every layer is Finish1; in that case both shell
                    // checks below fail and no shell is set.
                    var leadingFinishLayers = layers
                        .TakeWhile(x => x.Function == MaterialFunctionAssignment.Finish1).ToList();
                    var trailingFinishLayers = layers.AsEnumerable().Reverse().TakeWhile(x => x.Function == MaterialFunctionAssignment.Finish1).ToList();
                    
                    // The cap flag is set on the finish layers before
                    // CreateSimpleCompoundStructure reads them.
                    leadingFinishLayers.Concat(trailingFinishLayers).ToList().ForEach(X => X.LayerCapFlag = true);
                    var cs = CompoundStructure.CreateSimpleCompoundStructure(layers);
                    
                    // A shell is set only when at least one layer stays in the core between the
                    // two shells, since a shell cannot take every layer. Layers run from the
                    // exterior face, so the leading run is the exterior shell.
                    if (leadingFinishLayers.Count() > 0 && leadingFinishLayers.Count()<layers.Count()-trailingFinishLayers.Count())
                    {
                        cs.SetNumberOfShellLayers(ShellLayerType.Exterior, leadingFinishLayers.Count());

                    }
                    // Example: F, F, S, S, F gives an exterior shell of 2 (2 < 5 - 1) and an
                    // interior shell of 1 (1 < 5 - 2).
                    if (trailingFinishLayers.Count() > 0 && trailingFinishLayers.Count() < layers.Count() - leadingFinishLayers.Count())
                    {
                        cs.SetNumberOfShellLayers(ShellLayerType.Interior, trailingFinishLayers.Count());

                    }

                    return cs;
                }

                case BuiltInCategory.OST_Ceilings:
                {
                    // The trailing Finish1 run, which the ceiling builder leaves as the only Plate
                    // run, becomes the exterior shell if at least one layer stays outside it.
                    var enclosedLayers = layers.AsEnumerable().Reverse().TakeWhile(x => x.Function == MaterialFunctionAssignment.Finish1).ToList();

                    var cs = CompoundStructure.CreateSimpleCompoundStructure(layers);
                    // Ends are capped both structurally and analytically, and openings wrap
                    // Interior, whether or not a shell is set.
                    cs.EndCap = EndCapCondition.StructurallyAndAnalyticallyCapped;

                    if (enclosedLayers.Count() > 0 && enclosedLayers.Count() < layers.Count())
                    {
                        cs.SetNumberOfShellLayers(ShellLayerType.Exterior, enclosedLayers.Count());
                        cs.OpeningWrapping = OpeningWrappingCondition.Interior;
                    }
                    else
                    {
                        cs.OpeningWrapping = OpeningWrappingCondition.Interior;
                    }
                    return cs;

                }
                case BuiltInCategory.OST_Floors:
                {
                    // Floors get no shells: the break leads to the plain compound structure built
                    // below.
                    break;
                }
                default:
                    throw new NotImplementedException();
            }
            return CompoundStructure.CreateSimpleCompoundStructure(layers);
        }
    }
}
