using System;

namespace ImageGear.ART
{
    /// <summary>
    /// Defines a unit of measure/scaling by which to scale a horizontal and vertical distance.  For,
    /// instance, one inch, or one dot.
    /// </summary>
    public struct ImGearARTMeasurementUnit
    {
        /// <summary>
        /// The ratio aspectNumerator/aspectDenominator is how many of this unit make one meter, so
        /// meter is 1:1 and millimeter 1000:1. For example, an inch is 78740/2000 = 39.37 per
        /// meter.
        /// </summary>
        private readonly int aspectNumerator;
        private readonly int aspectDenominator;
        private readonly string name;
        private readonly string abbreviation;

        /// <summary>
        /// Creates a measurement unit.
        /// </summary>
        /// <param name="name">Long name of the unit.</param>
        /// <param name="abbreviation">Abbreviation of the unit.</param>
        /// <param name="aspectNumerator">Numerator of aspect ratio to compare to other units... </param>
        /// <param name="aspectDenominator">Denominator of aspect ratio.</param>
        /// <remarks>Note that the ratio is arbitrary; for a meter it is 1:1, for a millimeter 1000:1,
        /// etc.</remarks>
        public ImGearARTMeasurementUnit(string name, string abbreviation, int aspectNumerator, int aspectDenominator)
        {
            // Nothing is validated here, so a zero denominator or null strings are stored as
            // given.
            this.abbreviation = abbreviation;
            this.name = name;
            this.aspectNumerator = aspectNumerator;
            this.aspectDenominator = aspectDenominator;
        }

        /// <summary>
        /// A measurement in pixels.
        /// </summary>
        /// <remarks>For all practical terms this is a unitless measurement.  Some people do decide to determine
        /// a resolution for a monitor they have.</remarks>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Pixel
        {
            // A 0:0 ratio has a zero denominator, so it cannot be used to convert pixels to or
            // from the other units.
            get { return new ImGearARTMeasurementUnit("Pixels", "px", 0, 0); }
        }

        /// <summary>
        /// A measurement in feet.
        /// </summary>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Foot
        {
            // 6562/2000 = 3.281 feet per meter.
            get { return new ImGearARTMeasurementUnit("Feet", "ft." , 6562, 2000); }
        }

        /// <summary>
        /// A measurement in inches.
        /// </summary>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Inch
        {
            get { return new ImGearARTMeasurementUnit("Inches", "in.", 78740, 2000); }
        }

        /// <summary>
        /// A measurement in yards.
        /// </summary>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Yard
        {
            // 2187/2000 = 1.0935 yards per meter.
            get { return new ImGearARTMeasurementUnit("Yards", "yd", 2187, 2000); }
        }

        /// <summary>
        /// A measurement in miles.
        /// </summary>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Mile
        {
            // 62/100000 = 0.00062 miles per meter; the large denominator keeps the ratio in
            // integers.
            get { return new ImGearARTMeasurementUnit("Miles", "mi", 62, 100000); }
        }

        /// <summary>
        /// A measurement in micrometers.
        /// </summary>
        /// <units>µm</units>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Micrometer
        {
            // One million per meter, so 2 m becomes 2 × 1000000 = 2,000,000 µm.
            get { return new ImGearARTMeasurementUnit("Micrometers", "μm", 1000000, 1); }
        }

        /// <summary>
        /// A measurement in millimeters.
        /// </summary>
        /// <units>mm</units>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Millimeter
        {
            get { return new ImGearARTMeasurementUnit("Millimeters", "mm", 1000, 1); }
        }
        
        /// <summary>
        /// A measurement in centimeters.
        /// </summary>
        /// <units>cm</units>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Centimeter
        {
            get { return new ImGearARTMeasurementUnit("Centimeters", "cm", 100, 1); }
        }

        /// <summary>
        /// A measurement in decimeters.
        /// </summary>
        /// <units>dm</units>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Decimeter
        {
            get { return new ImGearARTMeasurementUnit("Decimeters", "dm", 10, 1); }
        }
        
        /// <summary>
        /// A measurement in meters.
        /// </summary>
        /// <units>m</units>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Meter
        {
            get { return new ImGearARTMeasurementUnit("Meters", "m", 1, 1); }
        }

        /// <summary>
        /// A measurement in dekameters.
        /// </summary>
        /// <units>dam</units>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Dekameter
        {
            // Ratios below one put the larger number in the denominator: 1/10 dekameter per meter.
            get { return new ImGearARTMeasurementUnit("Dekameters", "dam", 1, 10); }
        }

        /// <summary>
        /// A measurement in kilometers.
        /// </summary>
        /// <units>km</units>
        /// <seealso cref="ImGearARTMeasurementUnit"/>
        public static ImGearARTMeasurementUnit Kilometer 
        {
            get { return new ImGearARTMeasurementUnit("Kilometers", "km", 1, 1000); }
        }

        /// <summary>
        /// The numerator of the aspect ratio; i.e., 78740 is the numerator for one inch, 62 for one mile.
        /// </summary>
        public int AspectNumerator
        {
            get { return this.aspectNumerator; }
        }

        /// <summary>
        /// The denominator of the aspect ratio; i.e., 2000 is the denominator for one inch, 100000 for
        /// one mile.
        /// </summary>
        public int AspectDenominator
        {
            get { return this.aspectDenominator; }
        }

        /// <summary>
        /// A suggested abbreviation for the unit; i.e., "in." for inch.
        /// </summary>
        public string Abbreviation
        {
            get { return this.abbreviation; }
        }

        /// <summary>
        /// A suggested name for the unit; i.e., "Inches" for one inch.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Checks for equality between two units of measure.
        /// </summary>
        /// <param name="a">One unit of measure</param>
        /// <param name="b">Another unit of measure</param>
        /// <returns>This method returns true if the measurement unit is same as the other unit of
        /// measurement.</returns>
        /// <enumdoc>true</enumdoc>
        public static bool operator ==(ImGearARTMeasurementUnit a, ImGearARTMeasurementUnit b)
        {
            // The name and abbreviation count as well as the ratio, so two units with the same
            // ratio but different names are unequal. Strings compare ordinally and
            // case-sensitively.
            return a.name == b.name
                && a.abbreviation == b.Abbreviation
                && a.aspectNumerator == b.aspectNumerator
                && a.aspectDenominator == b.aspectDenominator;
        }

        /// <summary>
        /// Checks the inequality between two units of measure.
        /// </summary>
        /// <param name="a">A unit of measure</param>
        /// <param name="b">Another unit of measure</param>
        /// <returns>This method returns true if the measurement unit is not the same as the other
        /// units of measurement.</returns>
        /// <enumdoc>true</enumdoc>
        public static bool operator !=(ImGearARTMeasurementUnit a, ImGearARTMeasurementUnit b)
        {
            return !(a == b);
        }

        /// <summary>
        /// A hash code for a unit; based on its aspect ratio.
        /// </summary>
        /// <returns>A hash code based on aspect ratios</returns>
        /// <enumdoc>true</enumdoc>
        public override int GetHashCode()
        {
            // Equal units have equal ratio fields and so equal hashes, which keeps this consistent
            // with Equals. Different units can collide: decimeter 10×1 and dekameter 1×10 both
            // give 10, and pixel gives 0. The largest preset product is 78740×2000 = 157,480,000,
            // within int range; larger custom values would wrap in an unchecked context.
            return this.aspectNumerator * this.aspectDenominator;
        }

        /// <summary>
        /// The name of the unit as it's suggested to be displayed.
        /// </summary>
        /// <returns>The name of the unit as it is suggested to be displayed.</returns>
        /// <enumdoc>true</enumdoc>
        public override string ToString()
        {
            // For a default instance the name is null, so this returns null.
            return this.Name;
        }

        /// <summary>
        /// Determines if two instances of <see cref="ImGearARTMeasurementUnit"/>
        /// are equal.
        /// </summary>
        /// <param name="other"> An object to compare with this instance of <see cref="ImGearARTMeasurementUnit"/>. 
        /// </param>
        /// <returns><b>true</b> if the specified <see cref="Object"/> is equal to this instance ; false otherwise.</returns>
        /// <enumdoc>true</enumdoc>
        public override bool Equals(Object other)
        {
            // A null argument or a boxed value of another type fails the is test and returns
            // false.
            if (!(other is ImGearARTMeasurementUnit))
            {
                return false;
            }
            ImGearARTMeasurementUnit b = (ImGearARTMeasurementUnit)other;
            // This is the same rule as operator ==; the two must stay in step, or hashed
            // collections and == would disagree.
            return this.name == b.name
                && this.abbreviation == b.Abbreviation
                && this.aspectNumerator == b.aspectNumerator
                && this.aspectDenominator == b.aspectDenominator;
        }
    }
}
