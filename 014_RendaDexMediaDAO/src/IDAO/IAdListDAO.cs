using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IAdListDAO
    {
        void SetAdModifyTime(string adListId, DateTime now, DbConnection con);
    }
}
