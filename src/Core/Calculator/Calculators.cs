/*
 * Each subclass puts one E6B flight-computer problem into a Compute override. It reads its inputs
 * from the copy that Calculate made and writes its results back into that copy. Units, rounding,
 * angle wrapping and the shared wind, Magnus and variation formulas come from the base class, so
 * each class here holds only its formula. Most results are rounded to one decimal.
 */
using System;

namespace GroundSchool.Core.Calculator
{
    /// <summary>
    /// Shares Wind with WindDirection, so either variant fills in both WindSpeed and WindDirection.
    /// </summary>
    public class WindSpeed : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c) => Wind(c);
    }

    public class WindDirection : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c) => Wind(c);
    }

    /// <summary>Heading, ground speed and wind correction angle (+ right) to fly a course.</summary>
    public class HeadingWindCorrection : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c)
        {
            // WindSpeed·sin(angle) is the crosswind on the course, and divided by Airspeed it is
            // the sine of the correction. It must not exceed Airspeed, or Math.Asin returns NaN.
            var angle = Rad(c.WindDirection - c.Course);
            var correction = Math.Asin(c.WindSpeed * Math.Sin(angle) / c.Airspeed);
            c.Heading = Angle(c.Course + Deg(correction));
            // Example: course 090, wind from 360 at 20, airspeed 100. The angle is 270°, the
            // correction is asin(−0.2) = −11.5°, Heading is 78.5 and GroundSpeed is 100·cos 11.5°
            // = 98.0.
            c.GroundSpeed = Round(c.Airspeed * Math.Cos(correction) - c.WindSpeed * Math.Cos(angle));
            c.WindCorrection = Round(Deg(correction));
        }
    }

    /// <summary>Course, ground speed and drift angle (course − heading, + right) when flying a heading.</summary>
    public class CourseWindCorrection : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c)
        {
            var east = c.Airspeed * Math.Sin(Rad(c.Heading)) - c.WindSpeed * Math.Sin(Rad(c.WindDirection));
            var north = c.Airspeed * Math.Cos(Rad(c.Heading)) - c.WindSpeed * Math.Cos(Rad(c.WindDirection));
            var course = Deg(Math.Atan2(east, north));
            c.Course = Angle(course);
            c.GroundSpeed = Round(Math.Sqrt(east * east + north * north));
            // Wraps the drift into [−180, 180). C#'s % keeps the dividend's sign, so +540 lifts
            // negatives first. Example: heading 090, airspeed 100, wind from 360 at 20 gives east
            // 100, north −20, Course 101.3, GroundSpeed 102.0 and drift 11.3.
            c.WindCorrection = Round(((course - c.Heading) % 360 + 540) % 360 - 180);
        }
    }

    /// <summary>Conterminous USA; longitude west whatever its sign.</summary>
    public class MagneticVariationUSA : E6BCalculator
    {
        /// <summary>
        /// USA and Alaska pass westLongitude true, so −97 and 97 give the same variation. Europe
        /// keeps the sign.
        /// </summary>
        protected override void Compute(E6BConfiguration c) => Variation(c, true, -71.47, 1.1403, -0.40258, -0.003888, 0.004153);
    }

    /// <summary>Europe; longitude east positive, west negative.</summary>
    public class MagneticVariationEurope : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c) => Variation(c, false, 3.0488, -0.16311, -0.046272, -0.002082, 0.010091);
    }

    /// <summary>Alaska; longitude west whatever its sign.</summary>
    public class MagneticVariationAlaska : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c) => Variation(c, true, -120.91, 1.7247, 0.92501, -0.005591, -0.005934);
    }

    public class DensityAltitude : E6BCalculator
    {
        /// <summary>
        /// Adds 120 ft for each °C above the standard temperature of 15 − 2 per 1000 ft. Example:
        /// 5000 ft at 25 °C has a standard of 5 °C, so 5000 + 120·20 = 7400, in whole feet.
        /// </summary>
        protected override void Compute(E6BConfiguration c) =>
            c.DensityAltitude = Round(c.PressureAltitude + 120 * (Celsius(c) - (15 - 2 * c.PressureAltitude / 1000)), 0);
    }

    /// <summary>NWS wind chill (°F, mph); above 50 °F or below 3 mph it is the temperature.</summary>
    public class WindChill : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c)
        {
            var t = Fahrenheit(c);
            // The formula takes mph, so knots are converted first. The result is °F whatever
            // IsCelsius says.
            var mph = c.IsKnots ? c.WindSpeed * MphPerKnot : c.WindSpeed;
            var v = Math.Pow(mph, 0.16);
            c.WindChill = Round(t > 50 || mph < 3 ? t : 35.74 + 0.6215 * t - 35.75 * v + 0.4275 * t * v);
        }
    }

    public class Dewpoint : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c)
        {
            // Inverts the Magnus relation, so RelativeHumidity must be above 0 for the log.
            // Example: 20 °C at 50 % gives g = −0.693 + 1.340 = 0.647 and a dewpoint of 9.26 °C,
            // stored as 48.7 °F.
            var g = Math.Log(c.RelativeHumidity / 100) + Magnus(Celsius(c));
            c.Dewpoint = Round(ToFahrenheit(243.04 * g / (17.625 - g)));
        }
    }

    /// <summary>NWS heat index: the simple formula, or Rothfusz's regression with its adjustments from 80 °F.</summary>
    public class HeatIndex : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c)
        {
            var t = Fahrenheit(c);
            var rh = c.RelativeHumidity;
            var hi = 0.5 * (t + 61 + (t - 68) * 1.2 + rh * 0.094);
            // The regression replaces the simple result only when that result, averaged with the
            // temperature, reaches 80 °F.
            if ((hi + t) / 2 >= 80)
            {
                hi = -42.379 + 2.04901523 * t + 10.14333127 * rh - 0.22475541 * t * rh - 0.00683783 * t * t - 0.05481717 * rh * rh
                    + 0.00122874 * t * t * rh + 0.00085282 * t * rh * rh - 0.00000199 * t * t * rh * rh;
                if (rh < 13 && t > 80 && t < 112)
                {
                    hi -= (13 - rh) / 4 * Math.Sqrt((17 - Math.Abs(t - 95)) / 17);
                }
                else if (rh > 85 && t > 80 && t < 87)
                {
                    hi += (rh - 85) / 10 * (87 - t) / 5;
                }
            }
            c.HeatIndex = Round(hi);
        }
    }

    public class CelsiusToFahrenheit : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c) => c.Temperature = Round(ToFahrenheit(c.Temperature));
    }

    public class FahrenheitToCelsius : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c) => c.Temperature = Round(FahrenheitToCelsius(c.Temperature));
    }

    public class PressureCoversion : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c) =>
            c.Pressure = c.IsMillibars ? Round(c.Pressure / MbPerInHg, 2) : Round(c.Pressure * MbPerInHg);
    }

    public class RelativeHumidity : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c)
        {
            var dewpoint = c.IsDewpointCelsius ? c.DewpointTemperature : FahrenheitToCelsius(c.DewpointTemperature);
            // A dewpoint equal to the temperature gives exactly 100, and a lower one gives less.
            c.RelativeHumidity = Round(100 * Math.Exp(Magnus(dewpoint) - Magnus(Celsius(c))));
        }
    }

    public class KnotsToMPH : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c) => c.WindSpeed = Round(c.WindSpeed * MphPerKnot);
    }

    public class MPHToKnots : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c) => c.WindSpeed = Round(c.WindSpeed / MphPerKnot);
    }

    /// <summary>Crosswind (+ from the right) and headwind (+, tailwind −, in GroundSpeed) on the runway heading (Heading).</summary>
    public class RunwayCrosswinds : E6BCalculator
    {
        protected override void Compute(E6BConfiguration c)
        {
            // Example: runway heading 360, wind from 030 at 20. Crosswind is 10.0 from the right
            // and GroundSpeed is a 17.3 headwind.
            var angle = Rad(c.WindDirection - c.Heading);
            c.Crosswind = Round(c.WindSpeed * Math.Sin(angle));
            c.GroundSpeed = Round(c.WindSpeed * Math.Cos(angle));
        }
    }

    /// <summary>True airspeed from indicated airspeed and altitude in the standard atmosphere (density ratio).</summary>
    public class TrueAirspeed : E6BCalculator
    {
        /// <summary>
        /// Divides by the square root of the density ratio. Example: 100 at MSLAltitude 10000 gives
        /// a ratio of 0.738, a root of 0.859 and Airspeed 116.4.
        /// </summary>
        protected override void Compute(E6BConfiguration c) =>
            c.Airspeed = Round(c.IndicatedAirspeed / Math.Sqrt(Math.Pow(1 - 6.87559e-6 * c.MSLAltitude, 4.2559)));
    }
}
