namespace GroundSchool.Core.Calculator
{
    /// <summary>
    /// Inputs and results of the E6B calculations. The flags give the unit of the inputs: temperature °C (else °F),
    /// speed knots (else mph), pressure millibars (else inches of mercury), dewpoint °C (else °F).
    /// </summary>
    public class E6BConfiguration
    {
        public double GroundSpeed { get; set; }
        public double Airspeed { get; set; }
        public double Course { get; set; }
        public double Heading { get; set; }
        public double WindSpeed { get; set; }
        public double WindDirection { get; set; }
        public double WindCorrection { get; set; }
        public double LatitudeDegree { get; set; }
        public double LatitudeMinute { get; set; }
        public double LatitudeSecond { get; set; }
        public double LongitudeDegree { get; set; }
        public double LongitudeMinute { get; set; }
        public double LongitudeSecond { get; set; }
        public double MagneticVariation { get; set; }
        public double PressureAltitude { get; set; }
        public double DensityAltitude { get; set; }
        public double Temperature { get; set; }
        public double RelativeHumidity { get; set; }
        public double DewpointTemperature { get; set; }
        public double Dewpoint { get; set; }
        public double WindChill { get; set; }
        public double HeatIndex { get; set; }
        public double Pressure { get; set; }
        public double Crosswind { get; set; }
        public double IndicatedAirspeed { get; set; }
        public double MSLAltitude { get; set; }

        public bool IsCelsius { get; set; }
        public bool IsKnots { get; set; }
        public bool IsMillibars { get; set; }
        public bool IsDewpointCelsius { get; set; }

        /// <summary>Clears every value; the unit flags stay as the page's toggles show them.</summary>
        public void Reset()
        {
            foreach (var property in GetType().GetProperties())
            {
                if (property.PropertyType == typeof(double))
                {
                    property.SetValue(this, 0d);
                }
            }
        }

        internal E6BConfiguration Copy() => (E6BConfiguration)MemberwiseClone();
    }
}
