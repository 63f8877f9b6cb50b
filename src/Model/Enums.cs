/*
 * The enumerations that classify the model's products, crops, chemicals, landmarks, operations,
 * vehicles, tasks, sensors and units. Each member's value is its position, so the first member is
 * what an unset property holds, and inserting a member shifts every later value.
 */
namespace Brimeto.Ag.FarmModel
{
    public enum ProductForm
    {
        Unknown,
        Liquid,
        CropSeed,
        GranularSeed,
        GranularFertilizer,
        Anhydrous,
        Dry
    }

    /// <summary>
    /// Crop.MasterCrop is nullable, so a crop can carry either no value at all or Unknown.
    /// </summary>
    public enum MasterCrop
    {
        Unknown,
        Barley,
        Bean,
        Canola,
        Corn,
        CornSeed,
        Cotton,
        Millet,
        Oat,
        Peanut,
        Potatoes,
        Rice,
        Ryegrass,
        Sorghum,
        Soybeans,
        SugarBeets,
        Sunflower,
        Wheat
    }

    public enum ChemicalType
    {
        Undefined,
        Adjuvant,
        Fungicide,
        GrowthRegulator,
        Herbicide,
        Insecticide,
        Nematicide,
        Pesticide,
        Rodenticide,
        Other
    }

    public enum LandmarkType
    {
        Undefined,
        /// <summary>
        /// Landmark.IsBoundary tests for this member alone, and the field tests get OtherArea
        /// polygons back from legacy boundary export.
        /// </summary>
        OtherArea,
        Rock,
        Obstacle,
        PestObservation,
        Pest,
        Weed,
        Insect,
        Hole,
        Gate,
        Riser,
        Well,
        Burnedarea,
        Tank,
        House,
        Outbuilding,
        Utilitypole,
        Building
    }

    /// <summary>
    /// Used by ImplementProfile.OperationType, while Task keeps its kind in TaskType.
    /// </summary>
    public enum OperationType
    {
        Unknown,
        Harvesting,
        Planting,
        Seeding,
        Slurry,
        Spraying,
        Spreading,
        SubsurfaceDrainage,
        SurfaceDrainage,
        Swathing,
        Tillage
    }

    /// <summary>
    /// Used by Vehicle.Type, while VehicleProfile keeps its vehicle type as free text instead.
    /// </summary>
    public enum VehicleType
    {
        Unknown,
        Tractor,
        Harvester,
        Sprayer,
        Truck,
        Other
    }

    public enum TaskType
    {
        Unknown,
        Spread,
        Spray,
        SeedPlant,
        Tillage,
        Harvest
    }

    /// <summary>
    /// Sensor.CreateSensor falls back to a member's ToString as the sensor name, so renaming a
    /// member changes default sensor names.
    /// </summary>
    public enum SensorType
    {
        UnknownSensor,
        AppliedRate,
        Moisture,
        RelativePositionAccuracy,
        AltitudeAccuracy,
        PositionQuality,
        GroundSpeed,
        CrossTrackError,
        Nvdi,
        EstimatedPlantPopulation,
        EstimatedPlantSpacingIndex,
        EstimatedPlantSkipRatio,
        EstimatedPlantMultipleRatio,
        AntennaHeight,
        TotalArea,
        DynamicGuidanceState
    }

    /// <summary>
    /// Amount units of a product, then the rate units of an applied-rate sensor.
    /// </summary>
    public enum Units
    {
        None,
        Kernels,
        Seedlings,
        Spores,
        Bushel,
        Pounds,
        LBS,
        Kilograms,
        N,
        UnitN,
        Gallons,
        Liters,
        T_fl_oz,
        Modules,
        kgPha,
        lbPac,
        LPha,
        galPac,
        kernelsPha
    }
}
