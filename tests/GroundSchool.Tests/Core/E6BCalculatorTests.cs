/*
 * Checks each E6B calculator against reference figures within a tolerance. Every calculator takes
 * an E6BConfiguration with its inputs and returns a configuration with the result in a named
 * property. Near passes when the value lies within the tolerance, 0.1 by default. At builds a
 * configuration from latitude and longitude degrees and minutes.
 */
using GroundSchool.Core.Calculator;
using Xunit;
using Cfg = GroundSchool.Core.Calculator.E6BConfiguration;

namespace GroundSchool.Tests.Core
{
    public class E6BCalculatorTests
    {
        private static void Near(double actual, double expected, double tolerance = 0.1)
        {
            // The range is inclusive: with expected 98.0 and the default tolerance, any value from
            // 97.9 to 98.1 passes.
            Assert.InRange(actual, expected - tolerance, expected + tolerance);
        }

        private static Cfg At(double lat, double latMin, double lon, double lonMin) =>
            new Cfg { LatitudeDegree = lat, LatitudeMinute = latMin, LongitudeDegree = lon, LongitudeMinute = lonMin };

        [Fact]
        public void CalculationsMatchKnownValues()
        {
            // wind triangles with a right angle: sin(WCA) = 20/100
            var r = new HeadingWindCorrection().Calculate(new Cfg { WindDirection = 270, WindSpeed = 20, Airspeed = 100, Course = 360 });
            // asin(20/100) is about 11.54°, so the heading is 360 - 11.5 = 348.5 and the ground
            // speed is 100 × cos 11.54° ≈ 97.98.
            Near(r.Heading, 348.5);
            Near(r.GroundSpeed, 98.0);
            Near(r.WindCorrection, -11.5);
            // These are the same triangle's outputs fed back in, so both calculators must recover
            // the 20-knot wind from 270.
            var c = new Cfg { GroundSpeed = 97.98, Airspeed = 100, Course = 360, Heading = 348.46 };
            Near(new WindSpeed().Calculate(c).WindSpeed, 20);
            Near(new WindDirection().Calculate(c).WindDirection, 270);
            // A wind from 360 pushes a heading of 90 southward: the ground vector is (100, -20),
            // giving a course of 90 + atan(0.2) ≈ 101.3 and a ground speed of √10400 ≈ 102.0.
            r = new CourseWindCorrection().Calculate(new Cfg { WindDirection = 360, WindSpeed = 20, Airspeed = 100, Heading = 90 });
            Near(r.Course, 101.3);
            Near(r.GroundSpeed, 102.0);
            Near(r.WindCorrection, 11.3);

            // NOAA WMM 2025: Denver, New York, Berlin, Anchorage
            Near(new MagneticVariationUSA().Calculate(At(39, 44, 104, 59)).MagneticVariation, 7.6, 1.5);
            // The expected signs make easterly variation positive and westerly variation negative.
            Near(new MagneticVariationUSA().Calculate(At(40, 43, -74, 0)).MagneticVariation, -12.7, 1.5);
            Near(new MagneticVariationEurope().Calculate(At(52, 31, 13, 24)).MagneticVariation, 5.0, 1.5);
            Near(new MagneticVariationAlaska().Calculate(At(61, 13, 149, 54)).MagneticVariation, 14.2, 1.5);

            Near(new DensityAltitude().Calculate(new Cfg { PressureAltitude = 5000, Temperature = 77 }).DensityAltitude, 7400, 1);
            // 25 °C equals 77 °F, so with IsCelsius set the same 7400 ft is expected.
            Near(new DensityAltitude().Calculate(new Cfg { PressureAltitude = 5000, Temperature = 25, IsCelsius = true }).DensityAltitude, 7400, 1);

            // NWS charts, Magnus tables
            Near(new WindChill().Calculate(new Cfg { Temperature = 0, WindSpeed = 15 }).WindChill, -19, 0.5);
            // At 60 °F the expected result is the air temperature itself.
            Near(new WindChill().Calculate(new Cfg { Temperature = 60, WindSpeed = 15 }).WindChill, 60);
            Near(new HeatIndex().Calculate(new Cfg { Temperature = 90, RelativeHumidity = 60 }).HeatIndex, 100, 0.5);
            // The input is in Celsius, but 56.9 is the Fahrenheit form of a dewpoint near 13.8 °C.
            Near(new Dewpoint().Calculate(new Cfg { Temperature = 25, RelativeHumidity = 50, IsCelsius = true }).Dewpoint, 56.9, 0.3);
            // 52.6% matches 20 °C air with a 10 °C (50 °F) dewpoint.
            Near(new RelativeHumidity().Calculate(new Cfg { Temperature = 20, DewpointTemperature = 50, IsCelsius = true }).RelativeHumidity, 52.6, 0.5);

            c = new Cfg { Temperature = 100 };
            Near(new CelsiusToFahrenheit().Calculate(c).Temperature, 212);
            // The input configuration is left unchanged; the converted value appears only on the
            // returned one.
            Assert.Equal(100, c.Temperature);
            Near(new FahrenheitToCelsius().Calculate(new Cfg { Temperature = -40 }).Temperature, -40);
            Near(new PressureCoversion().Calculate(new Cfg { Pressure = 29.92 }).Pressure, 1013.2);
            // IsMillibars reverses the direction: 1013.25 mb converts to 29.92 inHg.
            Near(new PressureCoversion().Calculate(new Cfg { Pressure = 1013.25, IsMillibars = true }).Pressure, 29.92, 0.005);
            Near(new KnotsToMPH().Calculate(new Cfg { WindSpeed = 100 }).WindSpeed, 115.1);
            Near(new MPHToKnots().Calculate(new Cfg { WindSpeed = 115.1 }).WindSpeed, 100);
            // The wind is 30° off the runway: the crosswind is 20 × sin 30° = 10, and 20 × cos 30°
            // ≈ 17.3 comes back in GroundSpeed.
            r = new RunwayCrosswinds().Calculate(new Cfg { Heading = 360, WindDirection = 30, WindSpeed = 20 });
            Near(r.Crosswind, 10);
            Near(r.GroundSpeed, 17.3);
            // standard atmosphere at 10,000 ft: density ratio 0.7385
            Near(new TrueAirspeed().Calculate(new Cfg { IndicatedAirspeed = 150, MSLAltitude = 10000 }).Airspeed, 174.6, 0.5);
        }
    }
}
