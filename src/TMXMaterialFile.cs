/*
 * Turns one encrypted material file into a Product and adds it to the summary. The manifest's
 * document root supplies units, type and class, which decide the product kind and form, and other
 * root elements fill the remaining fields. Seed products get a Crop shared through summary.Crops,
 * so seed files of the same class reuse one Crop. An unsupported type adds nothing, and any
 * exception is logged to summary.LogMessages with a shortened path and then rethrown to the
 * caller.
 */
namespace Brimeto.Ag.FarmModel.TMX
{
    using FarmModel.Extensions;
    using System;
    using System.Linq;
    using System.Xml.Linq;

    internal class TMXMaterialFile : TMXFile
    {
        public TMXMaterialFile(string fileName)
            : base(fileName)
        {
        }

        public override void Read(Summary summary)
        {
            try
            {
                // The manifest keeps the zip archive open, so everything that reads the document
                // stays inside this using block.
                using (var manifest = this.OpenManifest())
                {
                    var root = manifest.DocumentRoot;
                    var rateUnit = root.EnumElement<TMXMaterialRateUnit>("units");
                    var type = root.EnumElement<TMXMaterialType>("type");
                    var materialClass = root.EnumElement<TMXMaterialClass>("class");

                    // Kind is chosen by type first and class second; a null result means the type
                    // is not handled, and the file is left out without a log entry.
                    var product = this.CreateProduct(summary, type, materialClass, root);
                    if (product == null)
                    {
                        return;
                    }

                    product.Name = this.Name;
                    product.Guid = this.UUID.ToGuid();
                    product.IsDeleted = root.BoolAttribute("isDeleted");
                    product.UpdatedUTC = root.NullableDateTimeElement("modified");
                    // Form and Units are set before the rate scaling below because that scaling
                    // branches on both.
                    product.Units = Helper.GetProductUnits(rateUnit, type);
                    product.Form = GetForm(type);
                    product.Notes = root.StringElement("notes");
                    product.Manufacturer = root.StringElement("manufacturer");
                    product.IsTrusted = root.BoolElement("trusted");

                    // Each rate is read from a child of the target_rate element and multiplied by
                    // 0.0001; for example, a stored rate_1 of 350000 becomes 35.
                    var defaultRate = root.DoubleChildElement("target_rate", "rate_1") * 0.0001;
                    var altRate = root.DoubleChildElement("target_rate", "rate_2") * 0.0001;
                    var increment = root.DoubleChildElement("target_rate", "increment") * 0.0001;
                    var min = root.DoubleChildElement("target_rate", "minimum") * 0.0001;
                    var max = root.DoubleChildElement("target_rate", "maximum") * 0.0001;

                    // Crop seed rates are multiplied by a further 1000, so the stored 350000 ends
                    // as 35000, a net factor of 0.1. This branch is checked first, so a crop seed
                    // product never gets the fluid-ounce division even when its units are T_fl_oz.
                    if (product.Form == ProductForm.CropSeed)
                    {
                        defaultRate *= 1000.0;
                        altRate *= 1000.0;
                        increment *= 1000.0;
                        min *= 1000.0;
                        max *= 1000.0;
                    }
                    else if (product.Units == Units.T_fl_oz)
                    {
                        // For T_fl_oz units each scaled rate is divided by 1.216, so 35 becomes
                        // about 28.78.
                        defaultRate /= 1.216;
                        altRate /= 1.216;
                        increment /= 1.216;
                        min /= 1.216;
                        max /= 1.216;
                    }

                    product.DefaultRate = defaultRate;
                    product.AlternateTargetRate = altRate;
                    product.MinRate = min;
                    product.MaxRate = max;
                    product.RateIncrement = increment;

                    product.Manufacturer = root.StringElement("manufacturer");

                    product.Density = root.NullableDoubleElement("density");

                    // The raw unit enum name is kept as a property because Units only holds the
                    // converted value.
                    product.Properties.Add("TmxMaterialRateUnit", rateUnit.ToString());

                    summary.Products.Add(product);
                }
            }
            catch (Exception ex)
            {
                // The logged file name starts at the first "AgData" in the path, when it is there.
                var index = this.FileName.IndexOf("AgData", 0, StringComparison.InvariantCultureIgnoreCase);
                summary.LogMessages.Add(new LogMessage {
                    StatusCode = StatusCode.Error,
                    Message = "There was an error processing the .agm file",
                    FileName = index >= 0 ? this.FileName.Substring(index) : this.FileName,
                    Exception = ex
                });

                // Rethrowing stops the caller's loop over files, so one bad material file ends the
                // whole read after its message is logged.
                throw;
            }
        }

        /// <summary>
        /// LIQUID picks by class: FERTILIZER_LIME gives a Fertilizer, WATER gives Water, and any
        /// other class gives a Chemical. Both seed types give a Seed, granular fertilizer and
        /// anhydrous give a Fertilizer, and any other type returns null.
        /// </summary>
        private Product CreateProduct(Summary summary, TMXMaterialType type, TMXMaterialClass materialClass, XElement root)
        {
            switch (type)
            {
                case TMXMaterialType.LIQUID:
                    switch (materialClass)
                    {
                        case TMXMaterialClass.FERTILIZER_LIME:
                            return CreateFertilizer(this.UUID, root);
                        case TMXMaterialClass.WATER:
                            return CreateWater(this.UUID, root);
                        default:
                            return CreateChemical(this.UUID, materialClass, root);
                    }
                case TMXMaterialType.ROW_CROP_SEED:
                case TMXMaterialType.GRANULAR_SEED:
                    return CreateSeed(this.UUID, materialClass, root, summary);
                case TMXMaterialType.GRANULAR_FERTILIZER:
                case TMXMaterialType.ANHYDROUS:
                    return CreateFertilizer(this.UUID, root);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Types outside the five handled ones return the enum value 0.
        /// </summary>
        private static ProductForm GetForm(TMXMaterialType type)
        {
            switch (type)
            {
                case TMXMaterialType.LIQUID:
                    return ProductForm.Liquid;
                case TMXMaterialType.ROW_CROP_SEED:
                    return ProductForm.CropSeed;
                case TMXMaterialType.GRANULAR_SEED:
                    return ProductForm.GranularSeed;
                case TMXMaterialType.GRANULAR_FERTILIZER:
                    return ProductForm.GranularFertilizer;
                case TMXMaterialType.ANHYDROUS:
                    return ProductForm.Anhydrous;
                default:
                    return 0;
            }
        }

        private static Product CreateChemical(string key, TMXMaterialClass materialClass, XElement root)
        {
            return new Chemical(key) {
                Type = GetChemicalType(materialClass),
                EPANumber = root.StringElement("epa_number"),
                RestrictedEntry = root.BoolElement("restricted"),
                PostingRequired = root.BoolElement("posting_required"),
                MaximumWindSpeed = root.NullableDoubleElement("max_wind_speed"),
                BufferDistance = root.NullableDoubleElement("buffer_dist")
            };
        }

        /// <summary>
        /// Classes that are not chemical classes, such as crop classes, map to Undefined.
        /// </summary>
        private static ChemicalType GetChemicalType(TMXMaterialClass materialClass)
        {
            switch (materialClass)
            {
                case TMXMaterialClass.ADJUVANT:
                    return ChemicalType.Adjuvant;
                case TMXMaterialClass.FUNGICIDE:
                    return ChemicalType.Fungicide;
                case TMXMaterialClass.GROWTH_REGULATOR:
                    return ChemicalType.GrowthRegulator;
                case TMXMaterialClass.HERBICIDE:
                    return ChemicalType.Herbicide;
                case TMXMaterialClass.NEMATICIDE:
                    return ChemicalType.Nematicide;
                case TMXMaterialClass.OTHER:
                    return ChemicalType.Other;
                case TMXMaterialClass.INSECTICIDE:
                    return ChemicalType.Pesticide;
                case TMXMaterialClass.RODENTICIDE:
                    return ChemicalType.Rodenticide;
                default:
                    return ChemicalType.Undefined;
            }
        }

        private static Product CreateSeed(string key, TMXMaterialClass materialClass, XElement root, Summary summary)
        {
            return new Seed(key) {
                Crop = GetOrAddCrop(materialClass, summary),
                SeedWeight = root.NullableDoubleElement("seeds_per_kilogram"),
                BushelWeight = root.NullableDoubleElement("bushel_weight")
            };
        }

        /// <summary>
        /// Crops are keyed by the class enum name, so a second CORN seed file finds the Crop added
        /// by the first instead of adding a duplicate.
        /// </summary>
        private static Crop GetOrAddCrop(TMXMaterialClass materialClass, Summary summary)
        {
            var key = materialClass.ToString();
            var crop = summary.Crops.FirstOrDefault(o => o.Key == key);
            if (crop == null)
            {
                crop = new Crop(key) {
                    Name = key,
                    MasterCrop = GetMasterCrop(materialClass)
                };

                summary.Crops.Add(crop);
            }

            return crop;
        }

        /// <summary>
        /// Classes without a matching master crop return the enum value 0.
        /// </summary>
        private static MasterCrop GetMasterCrop(TMXMaterialClass materialClass)
        {
            switch (materialClass)
            {
                case TMXMaterialClass.BARLEY:
                    return MasterCrop.Barley;
                case TMXMaterialClass.BEANS_DRY:
                    return MasterCrop.Bean;
                case TMXMaterialClass.CANOLA:
                    return MasterCrop.Canola;
                case TMXMaterialClass.CORN:
                    return MasterCrop.Corn;
                case TMXMaterialClass.CORN_SEED:
                    return MasterCrop.CornSeed;
                case TMXMaterialClass.COTTON:
                    return MasterCrop.Cotton;
                case TMXMaterialClass.MILLET:
                    return MasterCrop.Millet;
                case TMXMaterialClass.OATS:
                    return MasterCrop.Oat;
                case TMXMaterialClass.PEANUTS:
                    return MasterCrop.Peanut;
                case TMXMaterialClass.POTATOES:
                    return MasterCrop.Potatoes;
                case TMXMaterialClass.RICE:
                    return MasterCrop.Rice;
                case TMXMaterialClass.RYE:
                    return MasterCrop.Ryegrass;
                case TMXMaterialClass.SORGHUM_GRAIN:
                    return MasterCrop.Sorghum;
                case TMXMaterialClass.SOYBEANS:
                    return MasterCrop.Soybeans;
                case TMXMaterialClass.SUGAR_BEETS:
                    return MasterCrop.SugarBeets;
                case TMXMaterialClass.SUNFLOWERS:
                    return MasterCrop.Sunflower;
                case TMXMaterialClass.WHEAT:
                    return MasterCrop.Wheat;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The root element is not read, so fertilizer products carry only the common fields set in
        /// Read.
        /// </summary>
        private static Product CreateFertilizer(string key, XElement root) => new Fertilizer(key);

        private static Product CreateWater(string key, XElement root) => new Water(key);
    }
}
