// SOAP client of the web application's own Services/DBService.asmx, in the form a web-service
// proxy generator writes (SoapHttpClientProtocol, document/literal, wrapped): only the web
// methods, events and event arguments that the media server calls.
using System;
using System.ComponentModel;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using RendaDex.Media.Model.SecondaryDB;

namespace DBServiceClient.DBClient
{
    [WebServiceBinding(Name = "DBServiceSoap", Namespace = DBService.Ns)]
    public partial class DBService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Ns is used as the binding namespace, as the prefix of every SOAPAction (Ns + "/" +
        /// operation name), for the request and response wrapper elements, and for MessageModel's
        /// XML type. It has to equal the namespace the service itself declares.
        /// </summary>
        internal const string Ns = "http://www.mediaservice.example";

        /// <summary>
        /// Each completion callback is created on the first async call of its kind and then reused.
        /// InvokeAsync runs it through the synchronization context captured when that call started.
        /// </summary>
        private SendOrPostCallback DeleteMessageOperationCompleted;
        private SendOrPostCallback UpdatePasswordByDeviceIdOperationCompleted;

        /// <summary>
        /// These events are raised from the completion callbacks. If nobody subscribes, the outcome
        /// of the async call, including any error, is discarded.
        /// </summary>
        public event DeleteMessageCompletedEventHandler DeleteMessageCompleted;
        public event DelayMessageCompletedEventHandler DelayMessageCompleted;
        public event UpdatePasswordByDeviceIdCompletedEventHandler UpdatePasswordByDeviceIdCompleted;
        public event GetScreenStateByDeviceIdCompletedEventHandler GetScreenStateByDeviceIdCompleted;
        public event SetScreenStateByDeviceIdCompletedEventHandler SetScreenStateByDeviceIdCompleted;

        [SoapDocumentMethod(Ns + "/GetAllDidNames", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string[] GetAllDidNames()
        {
            // Invoke sends the request synchronously and returns the response values in order,
            // with the return value first, so element 0 is cast to the declared type. A SOAP fault
            // is thrown as an exception instead.
            object[] results = this.Invoke("GetAllDidNames", new object[0]);
            return (string[])results[0];
        }

        [SoapDocumentMethod(Ns + "/UpdateAttributes", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool UpdateAttributes(string deviceId, string[] keys, string[] values)
        {
            // keys and values are sent as two separate arrays, and this side does not check that
            // their lengths match.
            object[] results = this.Invoke("UpdateAttributes", new object[] { deviceId, keys, values });
            return (bool)results[0];
        }

        [SoapDocumentMethod(Ns + "/SetState", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool SetState(string[] keyvalues)
        {
            object[] results = this.Invoke("SetState", new object[] { keyvalues });
            return (bool)results[0];
        }

        [SoapDocumentMethod(Ns + "/SetPlayerState", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool SetPlayerState(string values)
        {
            // Takes the whole player state as one string, unlike SetState, which takes a string
            // array.
            object[] results = this.Invoke("SetPlayerState", new object[] { values });
            return (bool)results[0];
        }

        [SoapDocumentMethod(Ns + "/UpdatePasswordByDeviceId", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool UpdatePasswordByDeviceId(string deviceId)
        {
            object[] results = this.Invoke("UpdatePasswordByDeviceId", new object[] { deviceId });
            return (bool)results[0];
        }

        /// <summary>
        /// Returns at once, and the bool result arrives later through
        /// UpdatePasswordByDeviceIdCompleted. userState comes back in the event args so that a
        /// caller can tell concurrent calls apart.
        /// </summary>
        public void UpdatePasswordByDeviceIdAsync(string deviceId, object userState)
        {
            // Built only once, so repeated async calls reuse one delegate.
            if (this.UpdatePasswordByDeviceIdOperationCompleted == null)
            {
                this.UpdatePasswordByDeviceIdOperationCompleted = new SendOrPostCallback(this.OnUpdatePasswordByDeviceIdOperationCompleted);
            }
            this.InvokeAsync("UpdatePasswordByDeviceId", new object[] { deviceId }, this.UpdatePasswordByDeviceIdOperationCompleted, userState);
        }

        private void OnUpdatePasswordByDeviceIdOperationCompleted(object arg)
        {
            if (this.UpdatePasswordByDeviceIdCompleted != null)
            {
                // arg is the InvokeCompletedEventArgs that the base class hands to the callback,
                // carrying the raw results, the error, the cancel flag and userState.
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                // Wraps the raw values in the typed args, whose Result getter throws if the call
                // failed or was cancelled.
                this.UpdatePasswordByDeviceIdCompleted(this, new UpdatePasswordByDeviceIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethod(Ns + "/SetScreenStateByDeviceId", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool SetScreenStateByDeviceId(string deviceId, string content)
        {
            object[] results = this.Invoke("SetScreenStateByDeviceId", new object[] { deviceId, content });
            return (bool)results[0];
        }

        [SoapDocumentMethod(Ns + "/UpdateOnlinePlayersState", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void UpdateOnlinePlayersState(string[] onlinePlayers)
        {
            // No value comes back, but a fault still throws from Invoke.
            this.Invoke("UpdateOnlinePlayersState", new object[] { onlinePlayers });
        }

        [SoapDocumentMethod(Ns + "/PopMessages", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public MessageModel[] PopMessages(int count)
        {
            // count is sent to the service unchanged, and the response array is returned as it was
            // deserialized.
            object[] results = this.Invoke("PopMessages", new object[] { count });
            return (MessageModel[])results[0];
        }

        [SoapDocumentMethod(Ns + "/PopCategoryMessages", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public MessageModel[] PopCategoryMessages(int count, int category)
        {
            // The same call as PopMessages, with category passed as a second int.
            object[] results = this.Invoke("PopCategoryMessages", new object[] { count, category });
            return (MessageModel[])results[0];
        }

        [SoapDocumentMethod(Ns + "/DeleteMessage", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void DeleteMessage(string messageId)
        {
            this.Invoke("DeleteMessage", new object[] { messageId });
        }

        /// <summary>
        /// The async form of DeleteMessage; completion is reported through DeleteMessageCompleted,
        /// with no result value.
        /// </summary>
        public void DeleteMessageAsync(string messageId, object userState)
        {
            if (this.DeleteMessageOperationCompleted == null)
            {
                this.DeleteMessageOperationCompleted = new SendOrPostCallback(this.OnDeleteMessageOperationCompleted);
            }
            this.InvokeAsync("DeleteMessage", new object[] { messageId }, this.DeleteMessageOperationCompleted, userState);
        }

        private void OnDeleteMessageOperationCompleted(object arg)
        {
            if (this.DeleteMessageCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                // DeleteMessage returns nothing, so plain AsyncCompletedEventArgs is enough and
                // invokeArgs.Results is not passed on.
                this.DeleteMessageCompleted(this, new AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethod(Ns + "/SetMessageState", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void SetMessageState(string messageId, int state)
        {
            this.Invoke("SetMessageState", new object[] { messageId, state });
        }

        [SoapDocumentMethod(Ns + "/ClearExpiredMessages", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void ClearExpiredMessages()
        {
            // The operation takes no arguments, so an empty object array is passed as the
            // parameter list.
            this.Invoke("ClearExpiredMessages", new object[0]);
        }

        [SoapDocumentMethod(Ns + "/FindAreaList", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public AreaModel[] FindAreaList()
        {
            // The remaining methods unwrap element 0 inline, in the same way as above.
            return (AreaModel[])this.Invoke("FindAreaList", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "/FindCurrentWeatherByCityId", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public CurrentWeatherModel FindCurrentWeatherByCityId(string cityId)
        {
            return (CurrentWeatherModel)this.Invoke("FindCurrentWeatherByCityId", new object[] { cityId })[0];
        }

        [SoapDocumentMethod(Ns + "/SaveWeather", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool SaveWeather(CurrentWeatherModel[] CurrentWeatherList)
        {
            // SaveWeather sends CurrentWeatherModel items and SaveWeatherList sends WeatherModel
            // items; both answer with one bool.
            return (bool)this.Invoke("SaveWeather", new object[] { CurrentWeatherList })[0];
        }

        [SoapDocumentMethod(Ns + "/SaveWeatherList", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool SaveWeatherList(WeatherModel[] WeatherList)
        {
            return (bool)this.Invoke("SaveWeatherList", new object[] { WeatherList })[0];
        }
    }

    [Serializable]
    [XmlType(Namespace = DBService.Ns)]
    public partial class MessageModel
    {
        /// <summary>
        /// The XmlType attribute on the class puts it in the service namespace, and each property
        /// maps to an element of the same name.
        /// </summary>
        public string MessageId { get; set; }
        public string SourceId { get; set; }
        public string TargetId { get; set; }
        public int Category { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Data is sent as base64 text inside its element.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] Data { get; set; }
        /// <summary>
        /// DataLength is carried separately from Data, and nothing here ties it to Data.Length.
        /// </summary>
        public int DataLength { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ExpiredTime { get; set; }
        public int Priority { get; set; }
        public int State { get; set; }
    }

    /// <summary>
    /// The delete and delay handlers take plain AsyncCompletedEventArgs, because their operations
    /// return no value.
    /// </summary>
    public delegate void DeleteMessageCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    public delegate void DelayMessageCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    /// <summary>
    /// The other three handlers take typed args whose Result holds the operation's return value.
    /// </summary>
    public delegate void UpdatePasswordByDeviceIdCompletedEventHandler(object sender, UpdatePasswordByDeviceIdCompletedEventArgs e);

    public delegate void GetScreenStateByDeviceIdCompletedEventHandler(object sender, GetScreenStateByDeviceIdCompletedEventArgs e);

    public delegate void SetScreenStateByDeviceIdCompletedEventHandler(object sender, SetScreenStateByDeviceIdCompletedEventArgs e);

    public partial class UpdatePasswordByDeviceIdCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Raw values from the response; element 0 is the operation's return value.
        /// </summary>
        private object[] results;

        /// <summary>
        /// exception, cancelled and userState go to the base class, which Result checks before it
        /// reads results.
        /// </summary>
        internal UpdatePasswordByDeviceIdCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public bool Result
        {
            get
            {
                // Throws TargetInvocationException wrapping Error if the call failed, or
                // InvalidOperationException if it was cancelled, so results is read only after a
                // successful call.
                this.RaiseExceptionIfNecessary();
                return (bool)this.results[0];
            }
        }
    }

    public partial class GetScreenStateByDeviceIdCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal GetScreenStateByDeviceIdCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Result is a string here; the guard and the unwrapping are the same as in
        /// UpdatePasswordByDeviceIdCompletedEventArgs.
        /// </summary>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }

    public partial class SetScreenStateByDeviceIdCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal SetScreenStateByDeviceIdCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// The same guarded bool result as UpdatePasswordByDeviceIdCompletedEventArgs.
        /// </summary>
        public bool Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (bool)this.results[0];
            }
        }
    }

    public partial class SetStateCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal SetStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// The same guarded bool unwrapping as the other typed args.
        /// </summary>
        public bool Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (bool)this.results[0];
            }
        }
    }
}
