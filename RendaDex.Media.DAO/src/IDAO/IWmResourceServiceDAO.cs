/*
 * Declares one operation that adds a resource record for a user and returns a string rather than a
 * bool.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IWmResourceServiceDAO
    {
        string AddResourceInfo(WmResourceModel model, string userId, DbConnection conn);
    }
}
