/*
 * Names FourFlying attributes by fixed integer values, so members convert to and from int by those
 * numbers. The values are explicit and not contiguous: 7, 33, 45, 46 and 49 have no member, and
 * none is 0. So default(FLAttribute), or a cast from any unlisted int, gives a value that
 * Enum.IsDefined rejects. Members 9 to 32 come in TYPE/DIKTE pairs, with TYPE on the odd value and
 * DIKTE on the next even one, over three ZIJDE groups of four LAAG each. Members 34 to 42 repeat a
 * three-member pattern for frames 1 to 3.
 */
namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying.Mapping
{
    internal enum FLAttribute
    {
        REGEL_FRAME_1 = 1,
        STIJL_FRAME_1 = 2,
        REGEL_FRAME_2 = 3,
        STIJL_FRAME_2 = 4,
        REGEL_FRAME_3 = 5,
        STIJL_FRAME_3 = 6,
        Thickness = 8,
        PLAAT_ZIJDE_1_LAAG_1_BUITEN_TYPE = 9,
        PLAAT_ZIJDE_1_LAAG_1_BUITEN_DIKTE = 10,
        PLAAT_ZIJDE_1_LAAG_2_TYPE = 11,
        PLAAT_ZIJDE_1_LAAG_2_DIKTE = 12,
        PLAAT_ZIJDE_1_LAAG_3_TYPE = 13,
        PLAAT_ZIJDE_1_LAAG_3_DIKTE = 14,
        PLAAT_ZIJDE_1_LAAG_4_TYPE = 15,
        PLAAT_ZIJDE_1_LAAG_4_DIKTE = 16,
        PLAAT_ZIJDE_2_LAAG_1_BUITEN_TYPE = 17,
        PLAAT_ZIJDE_2_LAAG_1_BUITEN_DIKTE = 18,
        PLAAT_ZIJDE_2_LAAG_2_TYPE = 19,
        PLAAT_ZIJDE_2_LAAG_2_DIKTE = 20,
        PLAAT_ZIJDE_2_LAAG_3_TYPE = 21,
        PLAAT_ZIJDE_2_LAAG_3_DIKTE = 22,
        PLAAT_ZIJDE_2_LAAG_4_TYPE = 23,
        PLAAT_ZIJDE_2_LAAG_4_DIKTE = 24,
        PLAAT_ZIJDE_3_LAAG_1_BUITEN_TYPE = 25,
        PLAAT_ZIJDE_3_LAAG_1_BUITEN_DIKTE = 26,
        PLAAT_ZIJDE_3_LAAG_2_TYPE = 27,
        PLAAT_ZIJDE_3_LAAG_2_DIKTE = 28,
        PLAAT_ZIJDE_3_LAAG_3_TYPE = 29,
        PLAAT_ZIJDE_3_LAAG_3_DIKTE = 30,
        PLAAT_ZIJDE_3_LAAG_4_TYPE = 31,
        PLAAT_ZIJDE_3_LAAG_4_DIKTE = 32,
        AKOESTISCHE_ISOLATIE_FRAME_1_TYPE = 34,
        AKOESTISCHE_ISOLATIE_FRAME_1_DIKTE = 35,
        AKOESTISCHE_ISOLATIE_FRAME_1_MASSADICHTHEID = 36,
        AKOESTISCHE_ISOLATIE_FRAME_2_TYPE = 37,
        AKOESTISCHE_ISOLATIE_FRAME_2_DIKTE = 38,
        AKOESTISCHE_ISOLATIE_FRAME_2_MASSADICHTHEID = 39,
        AKOESTISCHE_ISOLATIE_FRAME_3_TYPE = 40,
        AKOESTISCHE_ISOLATIE_FRAME_3_DIKTE = 41,
        AKOESTISCHE_ISOLATIE_FRAME_3_MASSADICHTHEID = 42,
        RGB = 43,
        Inside_dimensions_BIM = 44,
        FABRIKANT = 47,
        URL = 48,
        ZBN_TRADE_MARK = 50,
        ZBN_BRANDNAME = 51,
        BIM_regels = 52,
        PIBNAME = 53
    }
}
