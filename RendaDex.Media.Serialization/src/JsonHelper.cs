/*
 * Wraps Newtonsoft.Json with settings shared by several methods: null members are omitted and
 * property names are camel-cased. Dates are written either as JavaScript Date constructors or as
 * "yyyy-MM-dd HH:mm:ss" text. Every serialize method produces indented output. The plain
 * DeserializeObject overloads use library defaults, while DeserializeObject1 applies the same
 * settings when reading.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace RendaDex.Media.Serialization
{
    public static class JsonHelper
    {
        public static string SerializeObject(object obj)
        {
            // Defaults to the JavaScript date form.
            return SerializeObject(obj, true);
        }

        public static string SerializeObject(object obj, bool jsDateFormat)
        {
            var setting = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                //忽略空值
                //键值首字母小写，开发者在序列化枚举时可以通过在Enum的字段上设置StringEnumConverter标签来将其作为字符串处理
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
            };
            //把datetime格式化为javascript识别的日期格式
            if (jsDateFormat)
            {
                // Dates come out as new Date(milliseconds) constructor calls, which makes the
                // output JavaScript rather than strict JSON.
                setting.Converters.Add(new JavaScriptDateTimeConverter());
            }
            
            string json = JsonConvert.SerializeObject(obj, Formatting.Indented, setting);
            return json;
        }

        public static string SerializeObjectIosDateTime(object obj)
        {
            var setting = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                //忽略空值
                //键值首字母小写，开发者在序列化枚举时可以通过在Enum的字段上设置StringEnumConverter标签来将其作为字符串处理
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
               
            };
            //把datetime格式化为yyyy-MM-dd HH:mm:ss
            var isoDateTimeConverter = new IsoDateTimeConverter();
            // This format has no time zone and no fraction, so offsets and sub-second parts are
            // not written.
            isoDateTimeConverter.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            setting.Converters.Add(isoDateTimeConverter);

            string json = JsonConvert.SerializeObject(obj, Formatting.Indented, setting);
            return json;
        }

        public static T DeserializeObject<T>(string json)
        {
            // Empty or whitespace input returns default(T): null for reference types, 0 for int.
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            // Library default settings: no camel-case resolver and no date converter, though
            // Newtonsoft still matches property names without regard to case.
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Untyped: a JObject, a JArray or a plain value.
        /// </summary>
        public static object DeserializeObject(string json)
        {
            return DeserializeObject<object>(json);
        }

        /// <summary>
        /// When reading, ignoring nulls leaves members at their defaults where the JSON has null,
        /// and with jsDateFormat the converter lets new Date(...) values be parsed.
        /// </summary>
        public static T DeserializeObject1<T>(string json, bool jsDateFormat)
        {
            var setting = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                //忽略空值
                //键值首字母小写，开发者在序列化枚举时可以通过在Enum的字段上设置StringEnumConverter标签来将其作为字符串处理
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
            };
            //把datetime格式化为javascript识别的日期格式
            if (jsDateFormat)
            {
                setting.Converters.Add(new JavaScriptDateTimeConverter());
            }
            return JsonConvert.DeserializeObject<T>(json, setting);
        }
    }
}
