/*
 * Carries one page of Film objects along with the total count, page size and current page number.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceFilms
    {
        private List<Film> filmList;
        public List<Film> FilmList
        {
            get { return filmList; }
            set { filmList = value; }
        }

        /// <summary>
        /// No member computes this count from FilmList or checks it against PageSize; it starts at
        /// 0.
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

    }
}
