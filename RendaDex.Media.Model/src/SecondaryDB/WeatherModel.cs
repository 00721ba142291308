/*
 * Carries one day's forecast for a city: day and night conditions, the temperature range, wind
 * text and the times the data was collected and issued. All members are plain field-backed
 * properties with no validation.
 */
using System;

namespace RendaDex.Media.Model.SecondaryDB
{
    public class WeatherModel
    {
        private string id = string.Empty;
        private string cityId = string.Empty;
        /// <summary>
        /// Date, CollectTime and IssueTime all default to the construction instant and are set
        /// independently of each other.
        /// </summary>
        private DateTime date = DateTime.Now;
        private DateTime collectTime = DateTime.Now;
        private string dayWeather = string.Empty;
        private string nightWeather = string.Empty;
        /// <summary>
        /// Temperatures are whole-number ints defaulting to 0; nothing enforces MaxTemperature
        /// being at least MinTemperature.
        /// </summary>
        private int maxTemperature;
        private int minTemperature;
        /// <summary>
        /// Wind and its description are free text, unlike the numeric WindLevel in
        /// CurrentWeatherModel.
        /// </summary>
        private string wind = string.Empty;
        private string windDescription = string.Empty;
        private DateTime issueTime = DateTime.Now; 
        private string displayName = string.Empty;

        public string Id
        {
            get{return id ;}
            set{id = value ;}
        }

        public string CityId
        {
            get{return cityId ;}
            set{cityId = value ;}
        }

        public DateTime Date
        {
            get{return date ;}
            set{date = value ;}
        }

        public DateTime CollectTime
        {
            get{return collectTime ;}
            set{collectTime = value ;}
        }

        public string DayWeather
        {
            get{return dayWeather ;}
            set{dayWeather = value ;}
        }

        public string NightWeather
        {
            get{return nightWeather ;}
            set{nightWeather = value ;}
        }

        public int MaxTemperature
        {
            get{return maxTemperature ;}
            set{maxTemperature = value ;}
        }

        public int MinTemperature
        {
            get{return minTemperature ;}
            set{minTemperature = value ;}
        }

        public string Wind
        {
            get{return wind ;}
            set{wind = value ;}
        }

        public string WindDescription
        {
            get{return windDescription ;}
            set{windDescription = value ;}
        }

        public DateTime IssueTime
        {
            get{return issueTime ;}
            set{issueTime = value ;}
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }
    }
}
