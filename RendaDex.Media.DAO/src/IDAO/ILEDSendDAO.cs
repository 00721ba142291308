/*
 * Declares storage for LED send records: adding, deleting, lookup by id or by device and time
 * window, check and uncheck marking, and updating the send state.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ILEDSendDAO
    {
        void Add(LEDSendModel model, DbConnection conn);
        /// <summary>
        /// Check and uncheck both record the user id and a time along with the record id.
        /// </summary>
        void CheckById(string id, string userId, DateTime dateTime, DbConnection conn);
        void DeleteById(string id, DbConnection conn);
        /// <summary>
        /// sort, direction and filter are passed in as plain strings.
        /// </summary>
        IList<LEDSendModel> Find(string sort, string direction, string filter, DbConnection conn);
        /// <summary>
        /// Limits one device's records to those between beginTime and endTime.
        /// </summary>
        List<LEDSendModel> FindByDateAndDeviceId(DateTime beginTime, DateTime endTime, string deviceId, DbConnection conn);
        List<LEDSendModel> FindByDeviceId(string deviceId, DbConnection conn);
        LEDSendModel FindById(string id, DbConnection conn);
        void UncheckById(string id, string userId, DateTime dateTime, DbConnection conn);
        void UpdateSendState(string id, string sendState, DbConnection conn);
    }
}
