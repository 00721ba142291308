/*
 * Carries one current-conditions weather reading for a city as plain get/set properties with no
 * logic of their own. Humidity and temperature are kept as strings, while wind level is an
 * integer, so any unit or format handling happens in the code that fills or displays these
 * objects.
 */
using System;

namespace RendaDex.Media.Model.SecondaryDB
{
    public class CurrentWeatherModel
    {
        private string id = string.Empty;
        private string cityId = string.Empty;
        /// <summary>
        /// Both timestamps default to the construction instant, so a reading built without setting
        /// them looks freshly collected and issued.
        /// </summary>
        private DateTime collectTime = DateTime.Now;
        private string windDirection = string.Empty;
        /// <summary>
        /// An int that defaults to 0; no range is enforced when it is set.
        /// </summary>
        private int windLevel;
        private string humidity = string.Empty;
        private string temperature = string.Empty;
        private DateTime issueTime = DateTime.Now;
        /// <summary>
        /// Every string field starts empty rather than null, so an unset value never reads as null
        /// unless a caller assigns null.
        /// </summary>
        private string displayName = string.Empty;

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string CityId
        {
            get
            {
                return cityId;
            }
            set
            {
                cityId = value;
            }
        }

        public DateTime CollectTime
        {
            get
            {
                return collectTime;
            }
            set
            {
                collectTime = value;
            }
        }

        public string WindDirection
        {
            get
            {
                return windDirection;
            }
            set
            {
                windDirection = value;
            }
        }

        public int WindLevel
        {
            get
            {
                return windLevel;
            }
            set
            {
                windLevel = value;
            }
        }

        public string Humidity
        {
            get
            {
                return humidity;
            }
            set
            {
                humidity = value;
            }
        }

        public string Temperature
        {
            get
            {
                return temperature;
            }
            set
            {
                temperature = value;
            }
        }

        public DateTime IssueTime
        {
            get
            {
                return issueTime;
            }
            set
            {
                issueTime = value;
            }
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
