/*
 * Declares the named value sets used for TMX boundaries, files, guidance, materials, rate units
 * and vehicles; only TMXFileType is public, the rest are internal to the assembly.
 */
namespace Brimeto.Ag.FarmModel.TMX
{
/// <summary>
/// Members without explicit values number from 0 in declaration order, so GENERIC is 0 and PIVOT is
/// 3; inserting a member shifts every later value.
/// </summary>
internal enum TMXBoundaryType
{
    GENERIC,
    HEADLANDS_OUTER,
    HEADLANDS_INNER,
    PIVOT
}

public enum TMXFileType
{
    FIELD,
    IMPLEMENT,
    MATERIAL,
    VEHICLE,
    USER,
    TASK
}

internal enum TMXGuidanceLineType
{
    /// <summary>
    /// Each UNDEFINED or UNKNOWN member comes first, so it equals 0, the default of an
    /// uninitialized field of that type.
    /// </summary>
    UNDEFINED,
    STRAIGHT,
    POLYLINE,
    POLYGON
}

internal enum TMXGuidanceType
{
    UNKNOWN,
    STRAIGHT_AB,
    CURVE,
    PIVOT,
    HEADLAND
}

internal enum TMXMaterialClass
{
    UNKNOWN,
    BARLEY,
    BEANS_DRY,
    CANOLA,
    CORN,
    CORN_SEED,
    POPCORN,
    COTTON,
    MILLET,
    OATS,
    PEANUTS,
    POTATOES,
    RICE,
    RYE,
    SORGHUM_GRAIN,
    SOYBEANS,
    SUGAR_BEETS,
    SUNFLOWERS,
    WHEAT,
    OTHER,
    HERBICIDE,
    INSECTICIDE,
    FUNGICIDE,
    NEMATICIDE,
    RODENTICIDE,
    FERTILIZER_LIME,
    ADJUVANT,
    GROWTH_REGULATOR,
    MANURE,
    WATER,
    ANHYDROUS
}

internal enum TMXMaterialRateUnit
{
    UNKNOWN,
    KILOSEEDS_PER_ACRE,
    BUSHELS_PER_ACRE,
    KILOSEEDS_PER_HECTARE,
    BUSHELS_PER_HECTARE,
    POUNDS_PER_ACRE,
    KILOGRAMS_PER_HECTARE,
    GALLONS_PER_ACRE,
    LITERS_PER_HECTARE,
    NITROGEN_POUNDS_PER_ACRE,
    NITROGEN_KILOGRAMS_PER_HECTARE,
    ANHYDROUS_POUNDS_PER_ACRE,
    ANHYDROUS_KILOGRAMS_PER_HECTARE,
    OUNCES_PER_ACRE,
    MILLILITERS_PER_HECTARE,
    CUBIC_FEET_PER_ACRE,
    CUBIC_METERS_PER_HECTARE,
    GALLONS_PER_SQUARE_FOOT,
    LITERS_PER_SQUARE_METER,
    SEEDS_PER_SQUARE_METER,
    SEEDS_PER_HECTARE
}

internal enum TMXMaterialType
{
    UNKNOWN=0,
    ROW_CROP_SEED,
    GRANULAR_SEED,
    GRANULAR_FERTILIZER,
    LIQUID,
    ANHYDROUS,
}

internal enum TMXVehicleType
{
    /// <summary>
    /// The first member is a real type rather than an unknown value, so a default value reads as
    /// TRACTOR_2WD_MFWD.
    /// </summary>
    TRACTOR_2WD_MFWD,
    TRACTOR_4WD,
    TRACTOR_TRACKED,
    COMBINE,
    SPRAYER,
    FLOATER,
    DRAINAGE_MACHINE,
    SWATHER_WINDROWER,
    OTHER,
    HARVESTER,
    TRUCK,
    RICE_TRANSPLANTER
}

}
