/*
 * Converts between the card's stored forms and the model. It hashes an item uuid into its archive
 * key, turns bytes to and from hex, opens entries written by AddGzEncXmlEntry, converts geometry
 * to and from base64 WKB through NetTopologySuite, and maps material rate units to model units.
 * Geometry crosses in both directions through one shared factory: ToNts when writing and FromNts
 * when reading, with polygons mapped ring by ring in the same order. The two unit helpers chain
 * together: GetProductUnits picks an amount unit from the rate unit or the material type, and
 * GetProductRateUnits turns that amount unit into a per-area rate unit.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Brimeto.Ag.FarmModel.Spatial;
using NetTopologySuite.IO;
using Nts = NetTopologySuite.Geometries;

namespace Brimeto.Ag.FarmModel.TMX
{
    /// <summary>
    /// The card format: the keys and encryption of item archives, geometry as base64 WKB, and the
    /// units of material rates.
    /// </summary>
    internal static class Helper
    {
        /// <summary>
        /// One factory builds every NTS geometry made in this class.
        /// </summary>
        private static readonly Nts.GeometryFactory Factory = new Nts.GeometryFactory();

        #region Archives

        /// <summary>
        /// An item's AES-256 key: the SHA-256 of its uuid's lower-case text.
        /// </summary>
        public static byte[] GetKey(Guid uuid) => SHA256.HashData(Encoding.UTF8.GetBytes(uuid.ToString()));

        /// <summary>
        /// The hex text is lower-case, so the bytes 0x0A, 0xFF become "0aff"; HexStringToBytes
        /// reads either case back.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes) => Convert.ToHexStringLower(bytes);

        public static byte[] HexStringToBytes(string hex) => Convert.FromHexString(hex);

        /// <summary>
        /// A readable stream of the document in an entry: AES-256-CBC decrypted, then gzip
        /// decompressed. Disposing it disposes stream.
        /// </summary>
        public static Stream Decrypt(Stream stream, byte[] key, byte[] iv)
        {
            // The layers are opened in the reverse order of AddGzEncXmlEntry: CryptoStream first,
            // then GZipStream on top, so each read decompresses bytes that have already been
            // decrypted.
            using (var aes = Aes.Create())
                return new GZipStream(new CryptoStream(stream, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read), CompressionMode.Decompress);
        }

        #endregion Archives

        #region Geometry

        /// <summary>
        /// Base64 of little-endian 2D WKB; null for null.
        /// </summary>
        public static string ToBase64String(IGeometry geometry) =>
            geometry == null ? null : Convert.ToBase64String(new WKBWriter(ByteOrder.LittleEndian, false, false, false).Write(ToNts(geometry)));

        /// <summary>
        /// Point, LineString (as Line), Polygon or MultiPolygon from base64 WKB; null for null or
        /// empty text and for other kinds of geometry.
        /// </summary>
        public static IGeometry ParseGeometry(string value) =>
            string.IsNullOrEmpty(value) ? null : FromNts(new WKBReader().Read(Convert.FromBase64String(value)));

        internal static Nts.Geometry ToNts(IGeometry geometry)
        {
            switch (geometry)
            {
                // Only X and Y are carried over, so the point is 2D.
                case Point point:
                    return Factory.CreatePoint(new Nts.Coordinate(point.X, point.Y));
                case Line line:
                    return Factory.CreateLineString(ToCoordinates(line));
                case Polygon polygon:
                    // The first ring becomes the shell and every later ring becomes a hole.
                    return ToNtsPolygon(polygon);
                case MultiPolygon multiPolygon:
                    return Factory.CreateMultiPolygon(multiPolygon.Select(ToNtsPolygon).ToArray());
                default:
                    // ToBase64String filters out null before calling here; any other IGeometry
                    // type ends in this exception.
                    throw new ArgumentException($"Unsupported geometry {geometry.GetType().Name}", nameof(geometry));
            }
        }

        /// <summary>
        /// NTS accepts a ring only when it is closed and has at least four points, so a square
        /// needs five points, the last repeating the first.
        /// </summary>
        private static Nts.Polygon ToNtsPolygon(Polygon polygon) =>
            Factory.CreatePolygon(
                Factory.CreateLinearRing(ToCoordinates(polygon[0])),
                polygon.Skip(1).Select(ring => Factory.CreateLinearRing(ToCoordinates(ring))).ToArray());

        private static Nts.Coordinate[] ToCoordinates(Line line) => line.Select(o => new Nts.Coordinate(o.X, o.Y)).ToArray();

        /// <summary>
        /// Geometry kinds not listed here, such as MultiLineString or GeometryCollection, come back
        /// as null, and ParseGeometry passes that null on.
        /// </summary>
        private static IGeometry FromNts(Nts.Geometry geometry)
        {
            switch (geometry)
            {
                case Nts.Point point:
                    return new Point(point.X, point.Y);
                // A LinearRing is a kind of LineString in NTS, so a lone ring is also read as a
                // Line.
                case Nts.LineString line:
                    return ToLine(line);
                case Nts.Polygon polygon:
                    return ToPolygon(polygon);
                case Nts.MultiPolygon multiPolygon:
                    // Every member of an NTS MultiPolygon is a Polygon, so the Cast holds.
                    return new MultiPolygon(multiPolygon.Geometries.Cast<Nts.Polygon>().Select(ToPolygon));
                default:
                    return null;
            }
        }

        /// <summary>
        /// The shell comes first and the holes after, the same order ToNtsPolygon writes, so a
        /// round trip keeps the rings in their places.
        /// </summary>
        private static Polygon ToPolygon(Nts.Polygon polygon) => new Polygon(new[] { polygon.Shell }.Concat(polygon.Holes).Select(ToLine));

        /// <summary>
        /// Only X and Y are read from each coordinate; any Z value is dropped.
        /// </summary>
        private static Line ToLine(Nts.LineString line) => new Line(line.Coordinates.Select(o => new Point(o.X, o.Y)));

        #endregion Geometry

        #region Units

        /// <summary>
        /// The amount unit of a rate unit. UNKNOWN and the cubic units fall back on the material
        /// type: liquids in litres, seeds in kernels, fertilizer and anhydrous in kilograms.
        /// </summary>
        public static Units GetProductUnits(TMXMaterialRateUnit rateUnit, TMXMaterialType type)
        {
            // The rate unit is checked first; the material type is used only when the rate unit
            // has no case in this switch.
            switch (rateUnit)
            {
                // Seed counts give Kernels whatever their area unit, so per acre and per hectare
                // map alike.
                case TMXMaterialRateUnit.KILOSEEDS_PER_ACRE:
                case TMXMaterialRateUnit.KILOSEEDS_PER_HECTARE:
                case TMXMaterialRateUnit.SEEDS_PER_SQUARE_METER:
                case TMXMaterialRateUnit.SEEDS_PER_HECTARE:
                    return Units.Kernels;
                case TMXMaterialRateUnit.BUSHELS_PER_ACRE:
                case TMXMaterialRateUnit.BUSHELS_PER_HECTARE:
                    return Units.Bushel;
                case TMXMaterialRateUnit.POUNDS_PER_ACRE:
                case TMXMaterialRateUnit.ANHYDROUS_POUNDS_PER_ACRE:
                    return Units.Pounds;
                case TMXMaterialRateUnit.KILOGRAMS_PER_HECTARE:
                case TMXMaterialRateUnit.ANHYDROUS_KILOGRAMS_PER_HECTARE:
                    return Units.Kilograms;
                // Nitrogen rates give N, and GetProductRateUnits turns N into kgPha, so
                // NITROGEN_POUNDS_PER_ACRE ends up as kgPha.
                case TMXMaterialRateUnit.NITROGEN_POUNDS_PER_ACRE:
                case TMXMaterialRateUnit.NITROGEN_KILOGRAMS_PER_HECTARE:
                    return Units.N;
                case TMXMaterialRateUnit.GALLONS_PER_ACRE:
                case TMXMaterialRateUnit.GALLONS_PER_SQUARE_FOOT:
                    return Units.Gallons;
                case TMXMaterialRateUnit.LITERS_PER_HECTARE:
                case TMXMaterialRateUnit.LITERS_PER_SQUARE_METER:
                case TMXMaterialRateUnit.MILLILITERS_PER_HECTARE:
                    return Units.Liters;
                case TMXMaterialRateUnit.OUNCES_PER_ACRE:
                    return Units.T_fl_oz;
            }

            // For example, an UNKNOWN rate unit on a LIQUID gives Liters, and on ROW_CROP_SEED
            // gives Kernels.
            switch (type)
            {
                case TMXMaterialType.LIQUID:
                    return Units.Liters;
                case TMXMaterialType.ROW_CROP_SEED:
                case TMXMaterialType.GRANULAR_SEED:
                    return Units.Kernels;
                case TMXMaterialType.GRANULAR_FERTILIZER:
                case TMXMaterialType.ANHYDROUS:
                    return Units.Kilograms;
                default:
                    // Any material type not listed above gives Units.None.
                    return Units.None;
            }
        }

        /// <summary>
        /// The rate unit of an applied-rate sensor for a product's amount unit.
        /// </summary>
        public static Units GetProductRateUnits(Units units)
        {
            // For example, Pounds gives lbPac; Bushel and T_fl_oz, which GetProductUnits can
            // return, have no case here and give None.
            switch (units)
            {
                case Units.Kilograms:
                case Units.N:
                    return Units.kgPha;
                case Units.Pounds:
                case Units.LBS:
                    return Units.lbPac;
                case Units.Liters:
                    return Units.LPha;
                case Units.Gallons:
                    return Units.galPac;
                case Units.Kernels:
                case Units.Seedlings:
                    return Units.kernelsPha;
                default:
                    return Units.None;
            }
        }

        #endregion Units
    }
}
