/*
 * Implements the on-demand video business layer: category and group upkeep, links between groups
 * and categories, film and resource records, review states, and the files that belong to videos.
 * Each database method takes a connection from BaseService.GetConnection, opens it if needed and
 * passes it to the one DAO resolved in the constructor, so no connection or transaction is shared
 * between calls. Multi-step writes are grouped in one transaction per call. Adding a film also
 * writes a transcoding request file under a Tasks folder, and editing or deleting videos removes
 * thumbnail, local and FTP files alongside the database changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using RendaDex.Media.Constant;
using RendaDex.Media.IDAO;
using System.Data;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using System.IO;
using RendaDex.Media.Model.NetWork;
using System.Web;

namespace RendaDex.Media.Service
{
	/// <summary>
	/// Function说明：点播业务
	/// CreateData：2013-06-25
	/// </summary>
	public class OnDemandService : BaseService
	{
		#region 构造器

		private IOnDemandServiceDAO DAO;

		public OnDemandService()
		{
			// The DAO is looked up by its registered name through BaseService and cast; if the
			// object is not an IOnDemandServiceDAO the constructor throws InvalidCastException, so
			// the methods below can rely on DAO being set.
			DAO = (IOnDemandServiceDAO)GetDAO("OnDemandServiceDAO");
		}

		#endregion

		#region 栏目管理-列表

		/// <summary>
		/// Function说明：查询列表
		/// Createdate：2013-06-26
		/// </summary>
		/// <param name="start">起始记录</param>
		/// <param name="limit">查询限制数量</param>
		/// <param name="categoryName">栏目名称</param>
		/// <returns>栏目数据</returns>
		public List<OnDemandCategoryModel> GetAllCategoryInfo(
			int start,
			int limit,
			out int count,
			string categoryName,
			UserModel user)
		{
			using (DbConnection conn = base.GetConnection())
			{
				// GetConnection may return a connection that is already open, and opening an open
				// connection throws, so Open is called only when the state differs; the using
				// block closes it once the DAO call returns.
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// count is an out value written by the DAO and handed straight back to the caller
				// alongside the page of rows selected by start and limit.
				return DAO.GetAllCategoryInfo(
					start, limit, out count, categoryName, conn, user);
			}
		}

		/// <summary>
		/// Function说明：删除列表
		/// Createdate：2013-06-26
		/// </summary>
		/// <param name="categoryIds">id数组</param>
		/// <returns>true：删除成功；false：删除失败。</returns>
		public bool DeleteCategoryInfo(List<string> categoryIds)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// No transaction is opened here, so whether the listed ids are deleted together or
				// one by one is left to the DAO.
				return DAO.DeleteCategoryInfo(categoryIds, conn);
			}
		}

		#endregion

		#region 栏目管理-新增

		/// <summary>
		/// Function说明：添加
		/// Createdate：2013-06-28
		/// </summary>
		/// <param name="model">栏目信息</param>
		/// <param name="userId">用户Id</param>
		/// <returns>true：新增成功；false：新增失败。</returns>
		public bool AddCategoryInfo(OnDemandCategoryModel model, String userId)
		{
			#region 事务处理开始

			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// RepeatableRead keeps rows read during this insert stable until commit or
				// rollback.
				using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
				{
					try
					{
						// 生成新的主键
						model.Id = NewID();

						// 医院：归属设置0
						if ("all".Equals(model.WardCode))
						{
							// A ward code of "all" stores Belong "0", which GetCanSelectedOnDemand
							// later treats as a public category; because the literal is on the
							// left, a null WardCode leaves Belong unchanged instead of throwing.
							model.Belong = "0";
						}

						bool flag = DAO.AddCategoryInfo(model, userId, conn);
						// A false result from the DAO rolls back and returns false; the newly
						// generated Id still stays on the caller's model.
						if (!flag)
						{
							tran.Rollback();
							return false;
						}

						tran.Commit();

						return true;
					}
					catch (Exception ex)
					{
						tran.Rollback();
						// Any exception rolls back first and is then rethrown, so callers see the
						// DAO's error rather than a false return.
						throw ex;
					}
				}
			}

			#endregion
		}

		#endregion

		#region 栏目管理-修改

		/// <summary>
		/// Function说明：修改
		/// Createdate：2013-06-28
		/// </summary>
		/// <param name="model">栏目信息</param>
		/// <param name="userId">用户Id</param>
		/// <returns>true：更新成功；false：更新失败。</returns>
		public bool ModifyCategoryInfo(OnDemandCategoryModel model, String userId)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// Runs without a transaction; the boolean comes straight from the DAO.
				return DAO.ModifyCategoryInfo(model, userId, conn);
			}
		}

		#endregion

		#region 分组管理-列表

		/// <summary>
		/// Function说明：查询列表
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="start">起始记录</param>
		/// <param name="limit">查询限制数量</param>
		/// <param name="groupName">分组名称</param>
		/// <param name="wardName">病区名称</param>
		/// <returns>分组数据</returns>
		public List<OnDemandGroupModel> GetAllGroupInfo(
			int start,
			int limit,
			out int count,
			string groupName,
			string wardName,
			UserModel user)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// Same pattern as the category list, with the ward name as an extra filter; count
				// is written by the DAO.
				return DAO.GetAllGroupInfo(
					start, limit, out count, groupName, wardName, conn, user);
			}
		}

		/// <summary>
		/// Function说明：删除列表
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="groupIds">id数组</param>
		/// <returns>true：删除成功；false：删除失败。</returns>
		public bool DeleteGroupInfo(List<string> groupIds)
		{
			#region 事务处理开始

			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// The group rows and each group's category links are removed in one RepeatableRead
				// transaction. DAO return values are not inspected, so this method returns true
				// whenever nothing throws, including for an empty id list.
				using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
				{
					try
					{
						// 删除分组数据
						DAO.DeleteGroupInfo(groupIds, conn);

						// 分组删除
						for (int count = 0; count < groupIds.Count; count++)
						{
							// 删除栏目
							DAO.DeleteGroupOnDemandRel(groupIds[count], conn);
						}

						tran.Commit();

						return true;
					}
					catch (Exception ex)
					{
						tran.Rollback();
						throw ex;
					}
				}
			}

			#endregion
		}

		#endregion

		#region 分组管理-新增

		/// <summary>
		/// Function说明：添加
		/// Createdate：2013-06-28
		/// </summary>
		/// <param name="model">分组信息</param>
		/// <param name="userId">用户Id</param>
		/// <returns>true：新增成功；false：新增失败。</returns>
		public bool AddGroupInfo(OnDemandGroupModel model, String userId)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.AddGroupInfo(model, userId, conn);
			}
		}
		#endregion

		#region 分组管理-栏目列表查询

		/// <summary>
		/// Function说明：可选择的点播栏目查询
		/// CreateData：2013-06-28
		/// </summary>
		/// <param name="groupId">分组Id</param>
		/// <returns>可选择的点播栏目一览</returns>
		public List<OnDemandCategoryModel> GetCanSelectedOnDemand(String groupId)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}

				// 当前分组信息取得
				OnDemandCategoryModel model = DAO.GetwmVodCateGroupById(groupId, conn);

				// 公共栏目
				if (model.Belong.Equals("0"))
				{
					// Belong "0" marks a public group and selects the public candidate query; any
					// other value takes the private query. Both queries receive the group's own
					// Belong and WardCode.
					return DAO.GetCanSelectedOnDemandByPublic(groupId, model.Belong, model.WardCode, conn);
				}
				// 私人栏目
				else
				{
					return DAO.GetCanSelectedOnDemandByPrivate(groupId, model.Belong, model.WardCode, conn);
				}
			}
		}

		/// <summary>
		/// Function说明：已选择的点播栏目查询
		/// CreateData：2013-06-28
		/// </summary>
		/// <param name="groupId">分组Id</param>
		/// <returns>已选择的点播栏目一览</returns>
		public List<OnDemandCategoryModel> GetAlreadySelectedOnDemand(String groupId)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.GetAlreadySelectedOnDemand(groupId, conn);
			}
		}

		/// <summary>
		/// Function说明：根据栏目Id与影片名称查询影片信息
		/// </summary>
		/// <param name="vodcateId">栏目Id</param>
		/// <param name="filmName">影片名称</param>
		/// <returns>影片信息</returns>
		public string GetWmFilmInfoByVodcateId(string vodcateId, string filmName)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.GetWmFilmInfoByVodcateId(vodcateId, filmName, conn);
			}
		}

		#endregion

		#region 分组管理-栏目保存

		/// <summary>
		/// Function说明：保存分组与点播栏目关系
		/// CreateData：2013-06-28
		/// </summary>
		/// <param name="groupId">分组Id</param>
		/// <param name="channelIds">加入采单的点播栏目IDS</param>
		/// <param name="userId">用户Id</param>
		/// <returns></returns>
		public bool SaveGroupOnDemandRel(string groupId, List<string> channelIds, string userId)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// This transaction uses the provider's default isolation and has no catch, so an
				// exception propagates and the uncommitted transaction is disposed by the using
				// block.
				using (DbTransaction tran = conn.BeginTransaction())
				{
					// 删除分组与点播栏目关系
					bool deleteFlag = DAO.DeleteGroupOnDemandRel(groupId, conn);

					// 新增分组与节目关系
					bool addFlg = true;
					for (int count = 0; count < channelIds.Count; count++)
					{
						// The loop index is the first argument of each link, so ids ["a","b"] are
						// written with 0 for "a" and 1 for "b", keeping list order; the first
						// false result stops further inserts.
						bool result = DAO.AddGroupOnDemandRel(count, channelIds[count], groupId, userId, conn);
						if (!result)
						{
							addFlg = false;
							break;
						}
					}

					// 删除且新增成功
					if (deleteFlag && addFlg)
					{
						// Commits only if deleting the old links and every insert succeeded. With
						// an empty channelIds list addFlg stays true, so the outcome depends on
						// the delete result alone.
						tran.Commit();

						return true;
					}
					// 事务的回滚
					else
					{
						tran.Rollback();

						return false;
					}
				}
			}
		}

		#endregion

		#region 视频点播-新增

		/// <summary>
		/// Function说明：新增视频信息
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="model">视频信息</param>
		/// <returns>新增视频资源ID</returns>
		public string AddVideoInfo(WmResourceModel model, UserModel user)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// Returns the new resource id produced by the DAO.
				return DAO.AddVideoInfo(model, conn, user);
			}
		}

		/// <summary>
		/// Function说明：新增视频点播信息
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="model">视频点播信息</param>
		/// <returns>true：新增成功；false：新增失败。</returns>
		public bool AddWmFilmInfo(OnDemandVideoModel model, string webDir)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// Steps run in this order: film row, film-to-resource link, transcoding request
				// file, then the state change. The link needs the Id and FilmResourceId that only
				// the DAO's returned model carries.
				using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
				{
					try
					{
						// 新增点播影片信息
						OnDemandVideoModel tmpModel = DAO.AddWmFilmInfo(model, conn);

						// 点播与资源关系设定
						WmFilmVideoRefModel refModel = new WmFilmVideoRefModel();
						// Values come from tmpModel, the DAO's result, not from the input model,
						// because the DAO supplies the new Id.
						refModel.FilmId = tmpModel.Id;
						refModel.FilmResourceId = tmpModel.FilmResourceId;
						refModel.CreateId = tmpModel.CreateId;
						refModel.ModifyId = tmpModel.ModifyId;
						Boolean flg = DAO.AddWmFilmVideoRefInfo(refModel, conn);
						if (!flg)
						{
							tran.Rollback();
							return false;
						}

						// 获取视频信息
						WmResourceModel resourceModel = DAO.SelectWmResourceByPath(tmpModel.Id, conn);
						VideoConvertModel videoConvertModel = new VideoConvertModel();
						// The resource is fetched by the new film's Id; its LocalPath becomes the
						// transcoding source and DeleteSource is set to true in the request.
						videoConvertModel.SourceFile = resourceModel.LocalPath;
						videoConvertModel.DeleteSource = true;
						// webDir is joined to resource.Path by plain concatenation, so one of them
						// must carry the separator. Example: "D:/web" + "/video/a.mp4" gives
						// directory "D:\web\video" and file "a.jpg", combined and slash-normalised
						// to "D:/web/video/a.jpg".
						videoConvertModel.Jpg = System.IO.Path.Combine(
							System.IO.Path.GetDirectoryName(webDir + resourceModel.Path),
							System.IO.Path.GetFileNameWithoutExtension(resourceModel.Path)
							+ ".jpg").Replace("\\", "/");
						videoConvertModel.Wm = resourceModel.RescourceId;

						// xml写入文件请求
						string xmlPath = FileHelper.GetTempFile_TempFolder(VideoConvertFolder) + ".tk";
						XmlHelper.ToFile(videoConvertModel, xmlPath);

						// 审核状态送审
						Boolean flg2 = DAO.UpdateWmResourceByStateAndStateCode("0", "2", resourceModel.RescourceId, conn);

						// Only when the resource is marked with state "0" and state code "2" is
						// the whole sequence committed; otherwise the film and link rows are
						// rolled back.
						if (flg2)
						{
							tran.Commit();
							return true;
						}
						else
						{
							tran.Rollback();
							return false;
						}
					}
					catch (Exception ex)
					{
						tran.Rollback();
						throw ex;
					}
				}
			}
		}

		/// <summary>
		/// File转码请求消息的存储路径
		/// </summary>
		private static string DocumentConvertFolder
		{
			get
			{
				// Combines the root with "DocumentConvert" and calls FileHelper.CreateFolder on
				// every read of the property.
				string dir = Path.Combine(ConvertRootFolder, "DocumentConvert");
				FileHelper.CreateFolder(dir);
				return dir;
			}
		}

		/// <summary>
		/// 视频转码请求消息的存储路径
		/// </summary>
		private static string VideoConvertFolder
		{
			get
			{
				// Same as above for "VideoConvert"; reading it also passes through
				// ConvertRootFolder, so both folders are handed to CreateFolder.
				string dir = Path.Combine(ConvertRootFolder, "VideoConvert");
				FileHelper.CreateFolder(dir);
				return dir;
			}
		}

		/// <summary>
		/// 转码根目录
		/// </summary>
		private static string ConvertRootFolder
		{
			get
			{
				// Goes two levels up from the base directory and adds "Tasks". BaseDirectory
				// normally ends with a separator, so GetParent of "C:\web\site\" is "C:\web\site",
				// its Parent is "C:\web", and the result is "C:\web\Tasks".
				string dir = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "Tasks");
				FileHelper.CreateFolder(dir);
				return dir;
			}
		}

		#endregion

		#region 视频点播-修改

		/// <summary>
		/// Function说明：修改视频信息
		/// Createdate：2013-06-28
		/// </summary>
		/// <param name="model">视频信息</param>
		/// <returns>true：更新成功；false：更新失败。</returns>
		public bool ModifyVideoInfo(OnDemandVideoModel model, string FtpHostIP, string FtpUserID, string FtpPassword, UserModel userModel)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// The stored film is reread inside the transaction. If OnDemandVideoModel.Equals
				// finds the edited model different, CheckState is reset to "1" before saving.
				using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
				{
					try
					{
						// 视频点播老信息取得
						OnDemandVideoModel originModel = DAO.GetVideoInfo(model.Id, conn, userModel);
						if (originModel == null)
						{
							// A missing film returns false without an explicit rollback; nothing
							// has been written yet and the using block disposes the transaction.
							return false;
						}

						// 对象实体相同比较
						if (!model.Equals(originModel))
						{
							// 更新成功 点播资源审核状态-未审核
							model.CheckState = "1";
						}

						// 视频图标资源ID更新
						if (String.IsNullOrEmpty(model.IconResourceId))
						{
							// An empty IconResourceId keeps the stored icon; because it then
							// equals the old id, the cleanup loop below deletes nothing.
							model.IconResourceId = originModel.IconResourceId;
						}

						// 更新前，查找视频图标存储目录
						List<string> videoId = new List<string>();
						// Old icon resources are looked up before the update, while the row still
						// points at them, so their paths are known afterwards.
						videoId.Add(originModel.IconResourceId);
						List<WmResourceModel> originResources = DAO.SelectIconResourceInfo(videoId, conn);

						// 更新视频点播信息
						bool flg = DAO.ModifyVideoInfo(model, userModel.Account, conn);
						if (flg)
						{
							// 视频更新成功后，删除原来的视频图标目录
							tran.Commit();

							// 更新之后，如果更新前老的图标路径与新路径不同，删除老路径对应的文件目录
							foreach (WmResourceModel resource in originResources)
							{
								// Commit happens first, so files are removed only after the new
								// icon is saved. Each old resource whose id differs from the new
								// IconResourceId has its directory, mapped through Server.MapPath,
								// deleted recursively; this needs a current HTTP request.
								if (!model.IconResourceId.Equals(resource.RescourceId))
								{
									string dir = HttpContext.Current.Server.MapPath(resource.Path);
									if (Directory.Exists(dir))
									{
										Directory.Delete(dir, true);
									}
								}
							}

							return true;
						}
						else
						{
							tran.Rollback();
							return false;
						}
					}
					catch (Exception ex)
					{
						tran.Rollback();
						throw ex;
					}
				}
			}
		}

		/// <summary>
		/// Function说明：修改资源信息
		/// Createdate：2013-06-28
		/// </summary>
		/// <param name="model">资源信息</param>
		/// <returns>true：更新成功；false：更新失败。</returns>
		public bool UpdateWmResourceInfo(WmResourceModel model)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
				{
					// A single DAO write: true commits, false rolls back, and an exception skips
					// both and leaves the transaction to disposal.
					bool flg = DAO.UpdateWmResourceInfo(model, conn);

					if (flg)
					{
						tran.Commit();
						return true;
					}
					else
					{
						tran.Rollback();
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Function说明：更新状态和子状态
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="State">状态</param>
		/// <param name="StateCode">子状态</param>
		/// <param name="ResourceId">资源ID</param>
		/// <returns>true：更新成功；false：更新失败。</returns>
		public bool UpdateWmResourceByStateAndStateCode(
			string State, string StateCode, string ResourceId)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
				{
					// Same commit-or-rollback pattern as UpdateWmResourceInfo, for the state and
					// state code only.
					bool flg = DAO.UpdateWmResourceByStateAndStateCode(State, StateCode, ResourceId, conn);

					if (flg)
					{
						tran.Commit();
						return true;
					}
					else
					{
						tran.Rollback();
						return false;
					}
				}
			}
		}

		#endregion

		#region 视频点播-列表

		/// <summary>
		/// Function说明：查询列表
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="start">起始记录</param>
		/// <param name="limit">查询限制数量</param>
		/// <param name="id">视频ID</param>
		/// <param name="videoName">视频名称</param>
		/// <param name="videoCategory">树形分类</param>
		/// <param name="videoState">编码状态</param>
		/// <param name="videoCheckState">审核状态</param>
		/// <returns>视频信息</returns>
		public List<OnDemandVideoModel> GetAllVideoInfo(int start,
			int limit,
			out int count,
			string id,
			string videoName,
			string videoCategory,
			string videoState, string videoCheckState,
			UserModel user)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// All filters are passed to the DAO as strings; count is written by the DAO.
				return DAO.GetAllVideoInfo(
					start, limit, out count, id, videoName, videoCategory, videoState, videoCheckState, conn, user);
			}
		}

		/// <summary>
		/// Function说明：获取当前栏目中的最大序号
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="cateId">当前栏目Id</param>
		/// <returns>当前栏目中的最大序号</returns>
		public int GetMaxOrderNoFilmByCate(string cateId)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.GetMaxOrderNoFilmByCate(cateId, conn);
			}
		}

		/// <summary>
		/// Function说明：获取系统中的最大序号
		/// Createdate：2013-06-27
		/// </summary>
		/// <returns>系统中的最大序号</returns>
		public int GetMaxFilmByCate()
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.GetMaxFilmByCate(conn);
			}
		}

		#endregion

		/// <summary>
		/// Function说明：查看视频
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="id">影片ID</param>
		/// <returns>视频资源第一帧的图片路径</returns>
		public string GetImagePath(string id)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				string path = DAO.GetImagePath(id, conn);
				if (string.IsNullOrWhiteSpace(path))
				{
					WmResourceModel model = DAO.SelectWmResourceByPath(id, conn);
					// A non-blank stored image path is returned as is; otherwise a .jpg beside the
					// video is derived. Example: "/video/a.mp4" gives "\video" and "a.jpg",
					// combined and normalised to "/video/a.jpg".
					path = Path.Combine(
							Path.GetDirectoryName(model.Path),
							Path.GetFileNameWithoutExtension(model.Path) + ".jpg").Replace("\\", "/"); ;
				}
				return path;
			}
		}

		/// <summary>
		/// Function说明：获取视频资源状态
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="id">栏目ID</param>
		/// <returns>视频资源</returns>
		public WmResourceModel GetVideoState(string id)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.GetVideoState(id, conn);
			}
		}

		/// <summary>
		/// Function说明：删除视频资源
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="videoIds">视频ID</param>
		/// <returns>true. 删除成功；false：删除失败</returns>
		public bool DeleteVideoInfo(List<string> videoIds, string FtpHostIP, string FtpUserID, string FtpPassword)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// File removal happens inside the transaction, but deleted files are not restored
				// by a rollback; only the database steps are.
				using (DbTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
				{
					try
					{
						// 查询视图资源集合
						List<WmResourceModel> resources = DAO.SelectVideoResourceInfo(videoIds, conn);

						// 更新资源状态 = “-”的视频ID集合
						List<string> wmIDs = new List<string>();
						// Ids of all found resources are kept so their state can be reset if an
						// FTP delete fails.
						foreach (WmResourceModel resource in resources)
						{
							wmIDs.Add(resource.RescourceId);
						}

						// 真正的删除电视节目和图片文件
						bool ftpFlg = true;
						// Resources whose Extension contains "mp4" lose their neighbouring .jpg,
						// any local copy and the FTP file; every other resource is treated as an
						// image and only its mapped file is deleted. Both branches use
						// Server.MapPath and need a current HTTP request.
						foreach (WmResourceModel resource in resources)
						{
							// 视频资源
							if (resource.Extension.Contains("mp4"))
							{
								// 设置为空白图片
								string jpgPath = Path.Combine(
									HttpContext.Current.Server.MapPath(Path.GetDirectoryName(resource.Path)),
									Path.GetFileNameWithoutExtension(resource.Path) + ".jpg").Replace("\\", "/");
								FileHelper.DeleteFile(jpgPath);

								// 本地资源删除
								if (!String.IsNullOrWhiteSpace(resource.LocalPath))
								{
									FileHelper.DeleteFile(resource.LocalPath);
								}
								// Because && short-circuits, once one FTP delete returns false,
								// FtpHelper.Delete is not called for the remaining videos, while
								// their thumbnails and local files are still removed.
								ftpFlg = ftpFlg && FtpHelper.Delete(resource.Path, FtpHostIP, FtpUserID, FtpPassword);
							}
							// 图片资源
							else
							{
								string imgPath = HttpContext.Current.Server.MapPath(resource.Path);
								FileHelper.DeleteFile(imgPath);
							}
						}

						// 真正的删除电视节目和图片文件 成功
						if (ftpFlg)
						{
							// With every FTP delete successful the resource rows are deleted;
							// otherwise the failure is logged and the collected resources are
							// reset through UpdateWmResourceByState.
							bool result = DAO.DeleteVideoResourceInfo(videoIds, conn);
						}
						// 审核状态设置回最初的审核状态保证能够被下次扫描到
						else
						{
							nlog.Error(
								"删除FTP服务器上视频文件失败,详情查看wm_resource 状态");
							bool result = DAO.UpdateWmResourceByState(wmIDs, conn);
						}

						// 更新节目状态
						bool result1 = DAO.DeleteVideoInfo(videoIds, conn);

						// Film records are deleted in both cases and no DAO result is checked, so
						// the method returns true unless something throws.
						tran.Commit();
						return true;
					}
					catch (Exception ex)
					{
						tran.Rollback();
						throw ex;
					}
				}
			}
		}

		/// <summary>
		/// Function说明：查询Wm资源根据ID
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="id">影片ID</param>
		/// <returns>资源信息</returns>
		public WmResourceModel SelectWmResourceByPath(string id)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.SelectWmResourceByPath(id, conn);
			}
		}

		/// <summary>
		/// Function说明：获取当前栏目中的最大序号
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="wardCode">病区code</param>
		/// <returns>当前栏目中的最大序号</returns>
		public int GetMaxOrderNoCategoryInfo(string wardCode)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.GetMaxOrderNoCategoryInfo(wardCode, conn);
			}
		}

		/// <summary>
		/// Function说明：点播有权限的病区查询
		/// Createdate：2013-06-27
		/// </summary>
		/// <returns>病区</returns>
		public List<WmWardModel> SelectWardByVod(UserModel user)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.SelectWardByVod(conn, user);
			}
		}

		/// <summary>
		/// Function说明：视频点播审核
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="filmIds">选择视频点播IDS</param>
		/// <param name="checkState">审核状态</param>
		/// <param name="checkWord">审核原因</param>
		/// <returns>true. 成功；false：失败</returns>
		public bool CheckVideoInfo(UserModel user, List<string> filmIds, string checkState, string checkWord)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.CheckVideoInfo(conn, user, filmIds, checkState, checkWord);
			}
		}

		/// <summary>
		/// Function说明：检查视频存不存在，如果存在提示错误
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="cateId">栏目Id</param>
		/// <param name="filmName">视频名字</param>	
		/// <returns>true.存在；false：不存在</returns>
		public bool CheckVideoExist(string cateId, string filmName)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return DAO.CheckVideoExist(conn, cateId, filmName);
			}
		}

		/// <summary>
		/// Function说明：获取Ftp服务器的相关信息
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="FtpHostIP">FTP服务器的IP</param>
		/// <param name="FtpUserID">FTP服务器访问的用户名</param>
		/// <param name="FtpPassword">FTP服务器访问的密钥</param>
		/// <param name="FileDir">FTP服务器上文件的路径</param>
		/// <returns>FTP服务器的相关信息</returns>
		public FtpServerModel GetFtpSeverInfo(string FtpHostIP, string FtpUserID, string FtpPassword, string FileDir)
		{
			// Only copies the four arguments into a new FtpServerModel; it opens no connection and
			// contacts no server.
			FtpServerModel ftpModel = new FtpServerModel();
			ftpModel.FtpHostIP = FtpHostIP;
			ftpModel.FtpUserID = FtpUserID;
			ftpModel.FtpPassword = FtpPassword;
			ftpModel.TargetDir = FileDir;

			return ftpModel;
		}

		/// <summary>
		/// Function说明：新增图片信息
		/// Createdate：2013-06-27
		/// </summary>
		/// <param name="model">视频信息</param>
		/// <returns>新增图片资源ID</returns>
		public string AddImageInfo(WmResourceModel model, UserModel user)
		{
			using (DbConnection conn = base.GetConnection())
			{
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				// Returns the new image resource id produced by the DAO.
				return DAO.AddImageInfo(model, conn, user);
			}
		}
	}
}
