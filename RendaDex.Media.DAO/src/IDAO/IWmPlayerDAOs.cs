/*
 * Declares the queries that serve player devices. They cover departments and doctors, hospital
 * information categories and items, live channels, modules, questionnaires and their answers,
 * films and their play statistics, and server settings by type. Nearly every call carries the
 * calling DeviceId. Every call that also takes Adress and WebPort returns an Interface* wrapper
 * type.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.IDAO
{
    public interface IWmPlayerDoctorDAO
    {
        InterfaceDepts GetDeptList(string DeviceId, DbConnection connection);
        /// <summary>
        /// Paging here uses curPage and pageSize as strings, not the int start and limit used
        /// elsewhere.
        /// </summary>
        InterfaceDoctorInfos GetDoctorList(string deptId, string DeviceId, string curPage, string pageSize, string Adress, int WebPort, DbConnection connection);
        InterfaceDoctor GetDoctor(string doctorCode, string deptId, string wardId, string DeviceId, string Adress, int WebPort, DbConnection connection);
    }

    public interface IWmPlayerHospitalDAO
    {
        InterfaceInfoCates GetHospitalInfoCateList(string DeviceId, string Adress, int WebPort, DbConnection connection);
        InterfaceInfoItems GetHospitalInfoItemList(string cateId, string DeviceId, string Adress, int WebPort, DbConnection connection);
    }

    public interface IWmPlayerLiveDAO
    {
        List<Channel> GetChannelList(DbConnection conn, string DeviceId);
        Channel GetChannelUrl(DbConnection conn, string ChannelId, string DeviceId);
    }

    public interface IWmPlayerModuleDAO
    {
        InterfaceModules GetModuleList(string DeviceId, string Adress, int WebPort, DbConnection connection);
    }

    public interface IWmPlayerQuestionnairesDAO
    {
        List<Questionnaire> getQuestionnaireList(DbConnection connection, string deviceId);
        Questionnaire getInterfaceQuestionnaire(DbConnection connection, string questionnaireId, string deviceId);
        /// <summary>
        /// getQuesion and getQuestionOption each take a Questionnaire and return one, so they can
        /// be applied one after another to a questionnaire from getInterfaceQuestionnaire.
        /// </summary>
        Questionnaire getQuesion(DbConnection connection, Questionnaire questionnaire);
        Questionnaire getQuestionOption(DbConnection connection, Questionnaire questionnaire);
        bool checkQuestionnaireStateByOptionId(DbConnection connection, string optionId);
        /// <summary>
        /// wardCodes is a single string, not a list, and this call returns nothing.
        /// </summary>
        void setInterfaceAnswer(DbConnection connection, string wardCodes, string deviceId, string optionId, string batch);
    }

    public interface IWmPlayerVodDAO
    {
        Film GetFilmInfo(string FilmId, string DeviceId, DbConnection conn);
        InterfaceFilms GetFilmList(string VodCateId, string DeviceId, string curPage, string pageSize, string Adress, int WebPort, DbConnection conn);
        InterfaceVodCates GetVodCateList(string DeviceId, DbConnection conn);
        /// <summary>
        /// Both submit calls take the same film, video and device ids and report with a bool.
        /// </summary>
        bool SubmitPlayCount(string FilmId, string VideoId, string DeviceId, DbConnection conn);
        bool SubmitAccessTime(string FilmId, string VideoId, string DeviceId, DbConnection conn);
    }

    public interface IWmServerDAO
    {
        WmServerModel GetWmServerInfo(string type, DbConnection conn);
    }
}
