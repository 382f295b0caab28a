/*
 * Calculate copies the configuration and hands the copy to the subclass's Compute, so the caller's
 * instance is left unchanged. The enums name each calculation and the inputs it reads. The
 * protected helpers convert units and angles, round, and hold the wind, Magnus and
 * magnetic-variation formulas that the subclasses call.
 */
using System;

namespace GroundSchool.Core.Calculator
{
    /// <summary>
    /// Base of the E6B calculations: Calculate returns a copy of the configuration with the results set.
    /// Angles in degrees true, wind "from"; speeds in one unit (knots or mph) unless a flag says otherwise.
    /// </summary>
    public abstract class E6BCalculator
    {
        /// <summary>
        /// Each *Input enum lists the configuration fields that its Variant reads; RunwayHeading,
        /// for example, is read from Heading.
        /// </summary>
        public enum Variant { WindSpeed, WindDirection, HeadingWindCorrection, CourseWindCorrection, MagneticVariationUSA, MagneticVariationEurope, MagneticVariationAlaska, DensityAltitude, WindChill, Dewpoint, HeatIndex, CelsiusToFahrenheit, FahrenheitToCelsius, PressureConversion, RelativeHumidity, KnotsToMPH, MPHToKnots, RunwayCrosswinds, TrueAirspeed }
        public enum WindSpeedInput { GroundSpeed, Airspeed, Course, Heading }
        public enum WindDirectionInput { GroundSpeed, Airspeed, Course, Heading }
        public enum HeadingWindCorrectionInput { WindSpeed, WindDirection, Airspeed, Course }
        public enum CourseWindCorrectionInput { WindSpeed, WindDirection, Airspeed, Heading }
        public enum MagneticVariationUSAInput { LatitudeDegree, LatitudeMinute, LatitudeSecond, LongitudeDegree, LongitudeMinute, LongitudeSecond }
        public enum MagneticVariationEuropeInput { LatitudeDegree, LatitudeMinute, LatitudeSecond, LongitudeDegree, LongitudeMinute, LongitudeSecond }
        public enum MagneticVariationAlaskaInput { LatitudeDegree, LatitudeMinute, LatitudeSecond, LongitudeDegree, LongitudeMinute, LongitudeSecond }
        public enum DensityAltitudeInput { PressureAltitude, Temperature }
        public enum WindChillInput { Temperature, Windspeed }
        public enum DewpointInput { Temperature, RelativeHumidity }
        public enum HeatIndexInput { Temperature, RelativeHumidity }
        public enum CelsiusToFahrenheitInput { Temperature }
        public enum FahrenheitToCelsiusInput { Temperature }
        public enum PressureInput { Pressure }
        public enum RelativeHumidityInput { Temperature, DewpointTemperature }
        public enum KnotsToMPHInput { Windspeed }
        public enum MPHToKnotsInput { Windspeed }
        public enum RunwayCrosswindsInput { RunwayHeading, WindDirection, WindSpeed }
        public enum TrueAirspeedInput { IndicatedAirspeed, MSLAltitude }

        /// <summary>
        /// MphPerKnot serves the wind-chill and knots/mph conversions; MbPerInHg serves the
        /// pressure conversion.
        /// </summary>
        protected const double MphPerKnot = 1.150779, MbPerInHg = 33.8639;

        public E6BConfiguration Calculate(E6BConfiguration configuration)
        {
            // Copy is a memberwise clone, and every property is a double or a bool, so the copy
            // shares nothing with the input.
            var result = configuration.Copy();
            Compute(result);
            return result;
        }

        /// <summary>
        /// Public and instance-level, unlike ToFahrenheit. Celsius and the FahrenheitToCelsius and
        /// RelativeHumidity classes go through it; for example, 212 gives 100.
        /// </summary>
        public double FahrenheitToCelsius(double fahrenheit) => (fahrenheit - 32) * 5 / 9;

        protected abstract void Compute(E6BConfiguration c);

        protected static double ToFahrenheit(double celsius) => celsius * 9 / 5 + 32;

        /// <summary>
        /// Brings the temperature input to °C according to IsCelsius; Fahrenheit below does the
        /// reverse.
        /// </summary>
        protected double Celsius(E6BConfiguration c) => c.IsCelsius ? c.Temperature : FahrenheitToCelsius(c.Temperature);

        protected static double Fahrenheit(E6BConfiguration c) => c.IsCelsius ? ToFahrenheit(c.Temperature) : c.Temperature;

        /// <summary>
        /// Halves round away from zero, not to even: 0.25 becomes 0.3, where Math.Round's default
        /// gives 0.2.
        /// </summary>
        protected static double Round(double value, int decimals = 1) => Math.Round(value, decimals, MidpointRounding.AwayFromZero);

        protected static double Rad(double degrees) => degrees * Math.PI / 180;

        protected static double Deg(double radians) => radians * 180 / Math.PI;

        /// <summary>Rounded whole-circle degrees in [0, 360).</summary>
        protected static double Angle(double degrees) => (Round(degrees) % 360 + 360) % 360;

        /// <summary>Wind (from) = ground vector − air vector, from GroundSpeed/Course and Airspeed/Heading.</summary>
        protected static void Wind(E6BConfiguration c)
        {
            var east = c.GroundSpeed * Math.Sin(Rad(c.Course)) - c.Airspeed * Math.Sin(Rad(c.Heading));
            var north = c.GroundSpeed * Math.Cos(Rad(c.Course)) - c.Airspeed * Math.Cos(Rad(c.Heading));
            c.WindSpeed = Round(Math.Sqrt(east * east + north * north));
            // Negating both components turns the "to" direction into "from". Angle then wraps the
            // result, so −11.5 becomes 348.5 and 359.96 rounds to 360.0 and then to 0. Example:
            // course and heading 360, ground speed 80, airspeed 100 give east 0 and north −20, so
            // WindSpeed is 20 from 360.
            c.WindDirection = Angle(Deg(Math.Atan2(-east, -north)));
        }

        /// <summary>Magnus saturation term for the dewpoint and relative humidity (°C).</summary>
        protected static double Magnus(double celsius) => 17.625 * celsius / (243.04 + celsius);

        protected static double Degrees(double degrees, double minutes, double seconds)
        {
            // The sign is taken from the degrees field alone, and minutes and seconds add to the
            // magnitude: −3, 30, 0 gives −3.5.
            var value = Math.Abs(degrees) + minutes / 60 + seconds / 3600;
            return degrees < 0 ? -value : value;
        }

        /// <summary>
        /// Magnetic variation (east positive, west negative) from a quadratic fit k0 + k1·lon + k2·lat + k3·lon² + k4·lon·lat
        /// to the 2025 isogonic lines of a region; good to about 1.5° inside that region.
        /// </summary>
        protected static void Variation(E6BConfiguration c, bool westLongitude, params double[] k)
        {
            // Only the magnitude of the latitude enters the fit.
            var lat = Math.Abs(Degrees(c.LatitudeDegree, c.LatitudeMinute, c.LatitudeSecond));
            var lon = Degrees(c.LongitudeDegree, c.LongitudeMinute, c.LongitudeSecond);
            // For these regions the fit takes west longitude as a positive number.
            if (westLongitude) { lon = Math.Abs(lon); }
            // k must hold at least five values, applied in the order k0 to k4 of the fit.
            c.MagneticVariation = Round(k[0] + k[1] * lon + k[2] * lat + k[3] * lon * lon + k[4] * lon * lat);
        }
    }
}
