/*
 * Nests weather response data: WeatherDataInfo holds the current reading, which pairs a symbol (a
 * file name and its URL) with a temperature kept as a whole number in tempValue.
 */
using System.Runtime.Serialization;

namespace DorreZo.Models.ResponseData
{
    public class WeatherDataInfo
    {
        [DataMember] public CurrentWeatherDataInfo Current { get; set; }
    }

    public class CurrentWeatherDataInfo
    {
        [DataMember] public SymbolWeatherDataInfo Symbol { get; set; }
        [DataMember] public TemperatureWeatherDataInfo Temperature { get; set; }

        public class SymbolWeatherDataInfo
        {
            [DataMember] public string File;
            [DataMember] public string FileUrl;
        }

        public class TemperatureWeatherDataInfo
        {
            [DataMember] public int tempValue;
        }
    }
}
