/*
 * Carries one page of DoctorInfo records together with the overall count, the page size and the
 * current page number.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceDoctorInfos
    {
        /// <summary>
        /// These three integers are stored as given; nothing checks them against the list's length
        /// or against each other.
        /// </summary>
        private int total;
        public int Total
        {
            get { return total; }
            set { total = value; }
        }

        private int pageSize;
        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        private int curPage;
        public int CurPage
        {
            get { return curPage; }
            set { curPage = value; }
        }

        private List<DoctorInfo> doctorInfoList;
        public List<DoctorInfo> DoctorInfoList
        {
            get { return doctorInfoList; }
            set { doctorInfoList = value; }
        }
    }
}
