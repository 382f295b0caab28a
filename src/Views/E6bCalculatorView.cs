/*
 * Backs an E6B flight-calculator screen whose front end reports the selected calculator, sends
 * each typed field as an index plus text, and asks for results. All entered values live in one
 * shared E6BConfiguration that Loaded creates, so Loaded must run before any other handler. Text
 * inputs are parsed to doubles and written to configuration properties chosen by the selected
 * calculator's input enum. Calculate runs the matching calculator class on that configuration and
 * returns its values through the "e6bCalculatorView_UpdateResult" call. Unit toggles flip flags on
 * the same configuration, and the two menu handlers open the unlock view or log out.
 */
using System;
using System.Linq;
using System.Globalization;
using DSWebAppFramework.Common;
using DSWebAppFramework.Win;
using GroundSchool.Core.Calculator;
using TinyIoC;
using GroundSchool.Core.Contracts.Services;

namespace GroundSchool.Views
{
    /// <summary>
    /// The handlers take only ints and strings, so calculator and input selections arrive as
    /// integers and are cast to the E6BCalculator enums here.
    /// </summary>
    public class E6bCalculatorView : DSWebAppFramework.Common.DSView
    {
        /// <summary>
        /// Selected calculator; it decides both how TextChanged reads an input index and which
        /// calculator Calculate runs. Loaded sets it to WindSpeed and VariantChanged replaces it.
        /// </summary>
        private E6BCalculator.Variant calculatorVariant;
        /// <summary>
        /// Input store shared by every calculator; it is null until Loaded runs, so calling any
        /// other handler that touches it earlier throws NullReferenceException.
        /// </summary>
        private E6BConfiguration e6bConfiguration;
        /// <summary>
        /// Resolved once in the constructor and used only by MenuView_LogOut.
        /// </summary>
        ISiteLicenseService siteLicenseService;

        public E6bCalculatorView(IDSWindowController viewManager) : base(viewManager)
        {
            // Taken from the current TinyIoC container rather than a constructor parameter, so
            // ISiteLicenseService must be registered there before this view is built, otherwise
            // Resolve throws.
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }

        /// <summary>
        /// Replaces the configuration with a new object, so running it again drops every typed
        /// value and unit flag, and puts the selection back on WindSpeed.
        /// </summary>
        public void E6bCalculatorView_Loaded()
        {
            e6bConfiguration = new E6BConfiguration();
            calculatorVariant = E6BCalculator.Variant.WindSpeed;
        }

        /// <summary>
        /// The int is cast with no range check; a value that names no Variant member is still
        /// stored, after which TextChanged and Calculate match none of their cases, so inputs are
        /// ignored and Calculate sends only the variant number.
        /// </summary>
        public void E6bCalculatorView_CalculatorVariantChanged(int variant)
        {
            calculatorVariant = (E6BCalculator.Variant)variant;
            // Runs on every selection, including re-selecting the same calculator, so the new
            // calculator starts from the configuration as Reset leaves it rather than from the
            // previous calculator's inputs.
            e6bConfiguration.Reset();
        }

        /// <summary>
        /// Here variant is the index of an input field within the selected calculator, not a
        /// calculator: the same int is cast to WindSpeedInput while WindSpeed is selected but to
        /// DewpointInput while Dewpoint is selected. An index that matches no case of the selected
        /// calculator changes nothing.
        /// </summary>
        public void E6bCalculatorView_TextChanged(int variant, string text)
        {
            text = text.Trim();
            double doubleValue = 0;
            // Culture-invariant parsing with NumberStyles.Any accepts thousands separators,
            // parentheses and exponents, so "1,234.5" gives 1234.5, "(5)" gives -5 and "2e3" gives
            // 2000.
            if (!double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
            {
                // Empty or unparsable text stores 0 instead of keeping the earlier value, so
                // clearing a box sets that input to zero.
                doubleValue = 0;
            }
                
            // Fields of different calculators share properties: every calculator listing Airspeed
            // writes the same Airspeed property, and Temperature serves seven calculators.
            switch (calculatorVariant)
            {
                // WindSpeed and WindDirection take the same four inputs: ground speed, airspeed,
                // course and heading.
                case E6BCalculator.Variant.WindSpeed:
                    switch ((E6BCalculator.WindSpeedInput)variant)
                    {
                        case E6BCalculator.WindSpeedInput.GroundSpeed:
                            e6bConfiguration.GroundSpeed = doubleValue;
                            break;
                        case E6BCalculator.WindSpeedInput.Airspeed:
                            e6bConfiguration.Airspeed = doubleValue;
                            break;
                        case E6BCalculator.WindSpeedInput.Course:
                            e6bConfiguration.Course = doubleValue;
                            break;
                        case E6BCalculator.WindSpeedInput.Heading:
                            e6bConfiguration.Heading = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.WindDirection:
                    switch ((E6BCalculator.WindDirectionInput)variant)
                    {
                        case E6BCalculator.WindDirectionInput.GroundSpeed:
                            e6bConfiguration.GroundSpeed = doubleValue;
                            break;
                        case E6BCalculator.WindDirectionInput.Airspeed:
                            e6bConfiguration.Airspeed = doubleValue;
                            break;
                        case E6BCalculator.WindDirectionInput.Course:
                            e6bConfiguration.Course = doubleValue;
                            break;
                        case E6BCalculator.WindDirectionInput.Heading:
                            e6bConfiguration.Heading = doubleValue;
                            break;
                    }
                    break;
                // HeadingWindCorrection takes Course as its fourth input and Calculate reads
                // Heading back, while CourseWindCorrection below takes Heading and returns Course.
                case E6BCalculator.Variant.HeadingWindCorrection:
                    switch ((E6BCalculator.HeadingWindCorrectionInput)variant)
                    {
                        case E6BCalculator.HeadingWindCorrectionInput.WindSpeed:
                            e6bConfiguration.WindSpeed = doubleValue;
                            break;
                        case E6BCalculator.HeadingWindCorrectionInput.WindDirection:
                            e6bConfiguration.WindDirection = doubleValue;
                            break;
                        case E6BCalculator.HeadingWindCorrectionInput.Airspeed:
                            e6bConfiguration.Airspeed = doubleValue;
                            break;
                        case E6BCalculator.HeadingWindCorrectionInput.Course:
                            e6bConfiguration.Course = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.CourseWindCorrection:
                    switch ((E6BCalculator.CourseWindCorrectionInput)variant)
                    {
                        case E6BCalculator.CourseWindCorrectionInput.WindSpeed:
                            e6bConfiguration.WindSpeed = doubleValue;
                            break;
                        case E6BCalculator.CourseWindCorrectionInput.WindDirection:
                            e6bConfiguration.WindDirection = doubleValue;
                            break;
                        case E6BCalculator.CourseWindCorrectionInput.Airspeed:
                            e6bConfiguration.Airspeed = doubleValue;
                            break;
                        case E6BCalculator.CourseWindCorrectionInput.Heading:
                            e6bConfiguration.Heading = doubleValue;
                            break;
                    }
                    break;
                // All three magnetic-variation calculators store latitude and longitude as six
                // separate degree, minute and second properties with no range check, so a typed 75
                // minutes is kept as 75.
                case E6BCalculator.Variant.MagneticVariationUSA:
                    switch ((E6BCalculator.MagneticVariationUSAInput)variant)
                    {
                        case E6BCalculator.MagneticVariationUSAInput.LatitudeDegree:
                            e6bConfiguration.LatitudeDegree = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationUSAInput.LatitudeMinute:
                            e6bConfiguration.LatitudeMinute = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationUSAInput.LatitudeSecond:
                            e6bConfiguration.LatitudeSecond = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationUSAInput.LongitudeDegree:
                            e6bConfiguration.LongitudeDegree = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationUSAInput.LongitudeMinute:
                            e6bConfiguration.LongitudeMinute = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationUSAInput.LongitudeSecond:
                            e6bConfiguration.LongitudeSecond = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.MagneticVariationEurope:
                    switch ((E6BCalculator.MagneticVariationEuropeInput)variant)
                    {
                        case E6BCalculator.MagneticVariationEuropeInput.LatitudeDegree:
                            e6bConfiguration.LatitudeDegree = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationEuropeInput.LatitudeMinute:
                            e6bConfiguration.LatitudeMinute = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationEuropeInput.LatitudeSecond:
                            e6bConfiguration.LatitudeSecond = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationEuropeInput.LongitudeDegree:
                            e6bConfiguration.LongitudeDegree = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationEuropeInput.LongitudeMinute:
                            e6bConfiguration.LongitudeMinute = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationEuropeInput.LongitudeSecond:
                            e6bConfiguration.LongitudeSecond = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.MagneticVariationAlaska:
                    switch ((E6BCalculator.MagneticVariationAlaskaInput)variant)
                    {
                        case E6BCalculator.MagneticVariationAlaskaInput.LatitudeDegree:
                            e6bConfiguration.LatitudeDegree = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationAlaskaInput.LatitudeMinute:
                            e6bConfiguration.LatitudeMinute = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationAlaskaInput.LatitudeSecond:
                            e6bConfiguration.LatitudeSecond = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationAlaskaInput.LongitudeDegree:
                            e6bConfiguration.LongitudeDegree = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationAlaskaInput.LongitudeMinute:
                            e6bConfiguration.LongitudeMinute = doubleValue;
                            break;
                        case E6BCalculator.MagneticVariationAlaskaInput.LongitudeSecond:
                            e6bConfiguration.LongitudeSecond = doubleValue;
                            break;
                    }
                    break;
                // Only pressure altitude and temperature feed density altitude; the temperature
                // unit comes from IsCelsius, set by TemperatureTypeChanged.
                case E6BCalculator.Variant.DensityAltitude:
                    switch ((E6BCalculator.DensityAltitudeInput)variant)
                    {
                        case E6BCalculator.DensityAltitudeInput.PressureAltitude:
                            e6bConfiguration.PressureAltitude = doubleValue;
                            break;

                        case E6BCalculator.DensityAltitudeInput.Temperature:
                            e6bConfiguration.Temperature = doubleValue;
                            break;
                    }
                    break;
                // WindChill stores its speed in WindSpeed, the same property the knot and MPH
                // conversions use.
                case E6BCalculator.Variant.WindChill:
                    switch ((E6BCalculator.WindChillInput)variant)
                    {
                        case E6BCalculator.WindChillInput.Temperature:
                            e6bConfiguration.Temperature = doubleValue;
                            break;
                        case E6BCalculator.WindChillInput.Windspeed:
                            e6bConfiguration.WindSpeed = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.Dewpoint:
                    switch ((E6BCalculator.DewpointInput)variant)
                    {
                        case E6BCalculator.DewpointInput.Temperature:
                            e6bConfiguration.Temperature = doubleValue;
                            break;
                        case E6BCalculator.DewpointInput.RelativeHumidity:
                            e6bConfiguration.RelativeHumidity = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.HeatIndex:
                    switch ((E6BCalculator.HeatIndexInput)variant)
                    {
                        case E6BCalculator.HeatIndexInput.Temperature:
                            e6bConfiguration.Temperature = doubleValue;
                            break;
                        case E6BCalculator.HeatIndexInput.RelativeHumidity:
                            e6bConfiguration.RelativeHumidity = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.CelsiusToFahrenheit:
                    switch ((E6BCalculator.CelsiusToFahrenheitInput)variant)
                    {
                        case E6BCalculator.CelsiusToFahrenheitInput.Temperature:
                            e6bConfiguration.Temperature = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.FahrenheitToCelsius:
                    switch ((E6BCalculator.FahrenheitToCelsiusInput)variant)
                    {
                        case E6BCalculator.FahrenheitToCelsiusInput.Temperature:
                            e6bConfiguration.Temperature = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.PressureConversion:
                    switch ((E6BCalculator.PressureInput)variant)
                    {
                        case E6BCalculator.PressureInput.Pressure:
                            e6bConfiguration.Pressure = doubleValue;
                            break;
                    }
                    break;
                // The dewpoint input has its own unit flag, IsDewpointCelsius, separate from
                // IsCelsius used for Temperature.
                case E6BCalculator.Variant.RelativeHumidity:
                    switch ((E6BCalculator.RelativeHumidityInput)variant)
                    {
                        case E6BCalculator.RelativeHumidityInput.Temperature:
                            e6bConfiguration.Temperature = doubleValue;
                            break;
                        case E6BCalculator.RelativeHumidityInput.DewpointTemperature:
                            e6bConfiguration.DewpointTemperature = doubleValue;
                            break;
                    }
                    break;
                // Both speed conversions write WindSpeed, and Calculate reads the converted value
                // back from WindSpeed.
                case E6BCalculator.Variant.KnotsToMPH:
                    switch ((E6BCalculator.KnotsToMPHInput)variant)
                    {
                        case E6BCalculator.KnotsToMPHInput.Windspeed:
                            e6bConfiguration.WindSpeed = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.MPHToKnots:
                    switch ((E6BCalculator.MPHToKnotsInput)variant)
                    {
                        case E6BCalculator.MPHToKnotsInput.Windspeed:
                            e6bConfiguration.WindSpeed = doubleValue;
                            break;
                    }
                    break;
                case E6BCalculator.Variant.RunwayCrosswinds:
                    switch ((E6BCalculator.RunwayCrosswindsInput)variant)
                    {
                        // The runway heading is kept in Heading, the property the wind calculators
                        // also use for aircraft heading.
                        case E6BCalculator.RunwayCrosswindsInput.RunwayHeading:
                            e6bConfiguration.Heading = doubleValue;
                            break;
                        case E6BCalculator.RunwayCrosswindsInput.WindDirection:
                            e6bConfiguration.WindDirection = doubleValue;
                            break;
                        case E6BCalculator.RunwayCrosswindsInput.WindSpeed:
                            e6bConfiguration.WindSpeed = doubleValue;
                            break;
                    }
                    break;
                // True airspeed uses indicated airspeed and MSL altitude; Calculate reads the
                // answer from Airspeed, not from IndicatedAirspeed.
                case E6BCalculator.Variant.TrueAirspeed:
                    switch ((E6BCalculator.TrueAirspeedInput)variant)
                    {
                        case E6BCalculator.TrueAirspeedInput.IndicatedAirspeed:
                            e6bConfiguration.IndicatedAirspeed = doubleValue;
                            break;
                        case E6BCalculator.TrueAirspeedInput.MSLAltitude:
                            e6bConfiguration.MSLAltitude = doubleValue;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Each unit toggle inverts its flag instead of setting it, so the front end must call once
        /// per real unit change; a repeated or missed call leaves the flag opposite to the unit
        /// shown.
        /// </summary>
        public void E6bCalculatorView_TemperatureTypeChanged()
        {
            e6bConfiguration.IsCelsius = !e6bConfiguration.IsCelsius;
        }

        /// <summary>
        /// Flips IsKnots on the shared configuration.
        /// </summary>
        public void E6bCalculatorView_SpeedTypeChanged()
        {
            e6bConfiguration.IsKnots = !e6bConfiguration.IsKnots;
        }

        /// <summary>
        /// Flips IsMillibars, which also picks the label Calculate puts on a pressure result.
        /// </summary>
        public void E6bCalculatorView_PressureTypeChanged()
        {
            e6bConfiguration.IsMillibars = !e6bConfiguration.IsMillibars;
        }

        /// <summary>
        /// Flips IsDewpointCelsius, the unit of the RelativeHumidity calculator's dewpoint input.
        /// </summary>
        public void E6bCalculatorView_DewpointTemperatureTypeChanged()
        {
            e6bConfiguration.IsDewpointCelsius = !e6bConfiguration.IsDewpointCelsius;
        }

        /// <summary>
        /// Resets the shared configuration but keeps the selected calculator.
        /// </summary>
        public void E6bCalculatorView_Clear()
        {
            e6bConfiguration.Reset();
        }

        public void E6bCalculatorView_Calculate()
        {
            // The variant is sent as an int with every result so the front end knows which result
            // layout to fill.
            DSCallConfig config = DSCallConfig.SetMethod("e6bCalculatorView_UpdateResult").AddParam("calculatorVariant", (int)calculatorVariant);
            E6BConfiguration resultConfiguration;

            // Calculators with one answer send it as "result"; those with several send "result_0",
            // "result_1" and "result_2" in a fixed order.
            switch (calculatorVariant)
            {
                case E6BCalculator.Variant.WindSpeed:
                    resultConfiguration = new WindSpeed().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.WindSpeed);
                    break;

                case E6BCalculator.Variant.WindDirection:
                    resultConfiguration = new WindDirection().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.WindDirection);
                    break;

                case E6BCalculator.Variant.HeadingWindCorrection:
                    resultConfiguration = new HeadingWindCorrection().Calculate(e6bConfiguration);
                    // Order is heading, ground speed, then wind correction.
                    config.AddParam("result_0", resultConfiguration.Heading).AddParam("result_1", resultConfiguration.GroundSpeed).AddParam("result_2", resultConfiguration.WindCorrection);
                    break;

                case E6BCalculator.Variant.CourseWindCorrection:
                    resultConfiguration = new CourseWindCorrection().Calculate(e6bConfiguration);
                    // Same layout as HeadingWindCorrection, with the computed course first.
                    config.AddParam("result_0", resultConfiguration.Course).AddParam("result_1", resultConfiguration.GroundSpeed).AddParam("result_2", resultConfiguration.WindCorrection);
                    break;

                case E6BCalculator.Variant.MagneticVariationUSA:
                    resultConfiguration = new MagneticVariationUSA().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.MagneticVariation);
                    break;

                case E6BCalculator.Variant.MagneticVariationEurope:
                    resultConfiguration = new MagneticVariationEurope().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.MagneticVariation);
                    break;

                case E6BCalculator.Variant.MagneticVariationAlaska:
                    resultConfiguration = new MagneticVariationAlaska().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.MagneticVariation);
                    break;

                case E6BCalculator.Variant.DensityAltitude:
                    resultConfiguration = new DensityAltitude().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.DensityAltitude);
                    break;

                // result_0 is the calculator's value unrounded; result_1 passes it through
                // FahrenheitToCelsius whatever IsCelsius says, then Math.Round, which sends
                // midpoints to the even integer, so 12.5 gives 12 and 13.5 gives 14.
                case E6BCalculator.Variant.WindChill:
                    {
                        var windchill = new WindChill();

                        resultConfiguration = windchill.Calculate(e6bConfiguration);
                        config.AddParam("result_0", resultConfiguration.WindChill);

                        double windChillInCelsius = System.Math.Round(windchill.FahrenheitToCelsius(resultConfiguration.WindChill));
                        config.AddParam("result_1", windChillInCelsius);
                    }
                    break;

                // Same two-value pattern as WindChill: raw dewpoint first, then its rounded
                // FahrenheitToCelsius value.
                case E6BCalculator.Variant.Dewpoint:
                    {
                        var dewpoint = new Dewpoint();

                        resultConfiguration = dewpoint.Calculate(e6bConfiguration);
                        config.AddParam("result_0", resultConfiguration.Dewpoint);

                        double dewpointInCelsius = System.Math.Round(dewpoint.FahrenheitToCelsius(resultConfiguration.Dewpoint));
                        config.AddParam("result_1", dewpointInCelsius);
                    }
                    break;

                // Same two-value pattern again for the heat index.
                case E6BCalculator.Variant.HeatIndex:
                    {
                        var heatIndex = new HeatIndex();
                        resultConfiguration = heatIndex.Calculate(e6bConfiguration);
                        config.AddParam("result_0", resultConfiguration.HeatIndex);

                        double heatIndexInCelsius = System.Math.Round(heatIndex.FahrenheitToCelsius(resultConfiguration.HeatIndex));

                        config.AddParam("result_1", heatIndexInCelsius);
                    }
                    break;

                case E6BCalculator.Variant.CelsiusToFahrenheit:
                    resultConfiguration = new CelsiusToFahrenheit().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.Temperature);
                    break;

                case E6BCalculator.Variant.FahrenheitToCelsius:
                    resultConfiguration = new FahrenheitToCelsius().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.Temperature);
                    break;

                // The only case that sends a string rather than a number.
                case E6BCalculator.Variant.PressureConversion:
                    resultConfiguration = new PressureCoversion().Calculate(e6bConfiguration);
                    string pressure;

                    // The label is the opposite of the input flag: IsMillibars false labels the
                    // result Millibars, true labels it in Hg, so 1013.2 with the flag false
                    // becomes "1013.2 Millibars". The number is formatted with the current
                    // culture, unlike the invariant parse.
                    if (!e6bConfiguration.IsMillibars)
                        pressure = string.Format("{0} Millibars", resultConfiguration.Pressure);
                    else
                        pressure = string.Format("{0} in Hg", resultConfiguration.Pressure);

                    config.AddParam("result", pressure);
                    break;

                case E6BCalculator.Variant.RelativeHumidity:
                    resultConfiguration = new RelativeHumidity().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.RelativeHumidity);
                    break;

                case E6BCalculator.Variant.KnotsToMPH:
                    resultConfiguration = new KnotsToMPH().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.WindSpeed);
                    break;

                case E6BCalculator.Variant.MPHToKnots:
                    resultConfiguration = new MPHToKnots().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.WindSpeed);
                    break;

                case E6BCalculator.Variant.RunwayCrosswinds:
                    resultConfiguration = new RunwayCrosswinds().Calculate(e6bConfiguration);
                    // Crosswind goes first, then ground speed.
                    config.AddParam("result_0", resultConfiguration.Crosswind).AddParam("result_1", resultConfiguration.GroundSpeed);
                    break;

                case E6BCalculator.Variant.TrueAirspeed:
                    resultConfiguration = new TrueAirspeed().Calculate(e6bConfiguration);
                    config.AddParam("result", resultConfiguration.Airspeed);
                    break;
            }

            // Sent once after the switch; a variant that matched no case still sends the call with
            // only calculatorVariant.
            config.Run(this);
        }

        public void E6bCalculatorView_Close()
        {
            Close();
        }

        /// <summary>
        /// Opens the unlock view modally at 1024 by 768 using GSWindow.ViewManager, not the
        /// controller given to this view.
        /// </summary>
        public void MenuView_ShowUnlockView()
        {
            (new UnlockView(GSWindow.ViewManager)).ShowModal(1024, 768);
        }

        /// <summary>
        /// Closes this view first, then shows a progress dialog while the license service logs out,
        /// and finally opens the menu full screen.
        /// </summary>
        public async void MenuView_LogOut()
        {
            Close();
            ShowProgressDialog("Please wait...");
            // If LogOutAsync throws, the lines after the await do not run, so the dialog stays up
            // and no menu opens; being async void, the method cannot be awaited by its caller.
            await siteLicenseService.LogOutAsync();
            HideProgressDialog();  
            (new MenuView(GSWindow.ViewManager)).ShowFullscreen();
        }
    }
}
