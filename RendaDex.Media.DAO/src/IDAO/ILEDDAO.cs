/*
 * Declares LED storage. LEDs keep their attributes apart: AddAttribute, ModifyAttribute and
 * DeleteAttribute act on attribute models, and group allocation is a separate call.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ILEDDAO
    {
        void Add(LEDModel model, DbConnection conn);
        void AddAttribute(LEDAttributeModel item, DbConnection conn);
        void AllocationGroup(string ledId, string groupId, DbConnection conn);
        /// <summary>
        /// Takes an LED id, so it removes the attributes keyed to that LED rather than a single
        /// attribute.
        /// </summary>
        void DeleteAttribute(string ledId, DbConnection conn);
        void DeleteLED(string ledId, DbConnection conn);
        /// <summary>
        /// Returns every LED with its attributes attached, which saves a FindAttrs call per LED.
        /// </summary>
        List<LEDModel> FindAllLedWithAttrs(DbConnection conn);
        List<LEDAttributeModel> FindAttrs(string id, DbConnection conn);
        LEDModel FindByDeviceId(string deviceId, DbConnection conn);
        List<LEDModel> FindByGroupId(string groupId, DbConnection conn);
        LEDModel FindById(string id, DbConnection conn);
        /// <summary>
        /// An IP can match more than one LED, so a list comes back.
        /// </summary>
        List<LEDModel> FindByIp(string ip, DbConnection conn);
        void Modify(LEDModel led, DbConnection conn);
        void ModifyAttribute(LEDAttributeModel item, DbConnection conn);
    }
}
