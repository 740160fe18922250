/*
 * Keeps a user's stored notices in step with a newly supplied notices document. UpdateNews reads
 * the stored set through QueryNews, which turns database rows into NewsDTO items and picks up the
 * two content versions. ComposeLatestNews then decides which incoming items replace stored ones
 * and which stored IDs must be removed. Announcements are merged separately from product news
 * (Feature and Hotfix): an announcement is replaced when its text changes, while product news and
 * the maintenance-time entry are replaced only when the incoming content version is higher. A save
 * happens only when the merge has something to insert or delete.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Data;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.DTOs;
using LogManager = log4net.LogManager;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
	/// <summary>
	/// NoticesBussiness class
	/// </summary>
	public class Notices
	{
		private readonly log4net.ILog _logger;

		private readonly NoticesDatabaseUtility _noticesDatabaseUtility;

		/// <summary>
		/// Constructor
		/// </summary>
		public Notices()
		{
			this._logger = LogManager.GetLogger(typeof(Notices));
			this._noticesDatabaseUtility = new NoticesDatabaseUtility();
		}

		public void UpdateNews(string userGuid, NoticesDocument newDocument)
		{
			_logger.DebugFormat("__{0}__: {1}: Enter function",
				this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

			// The stored document is read first so the merge can compare versions and collect the
			// IDs of stored rows being replaced.
			NoticesDocument oldDocument = QueryNews(userGuid);
			Tuple<NoticesDocument, List<long>> outcome = ComposeLatestNews(oldDocument, newDocument);

			_logger.DebugFormat("__{0}__: {1}: newDocument.News length = {2}",
				this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, outcome?.Item1?.News?.Count);
			_logger.DebugFormat("__{0}__: {1}: deleteIDs length = {2}",
				this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, outcome?.Item2?.Count);

			// Skips the database write when the merge produced no items and no deletions, for
			// example when the incoming document is empty or nothing changed.
			if (hasUpdateItemsByNews(outcome.Item1, outcome.Item2))
			{
				this._noticesDatabaseUtility.SaveNewsContent(outcome.Item1, outcome.Item2);
			}

			_logger.DebugFormat("__{0}__: {1}: Leave function",
				this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
		}

		public void UpdateNewsAsRead(string userGuid)
		{
			_logger.DebugFormat("__{0}__: {1}: Enter function",
				this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

			this._noticesDatabaseUtility.SaveReadRecordByGUID(userGuid);

			_logger.DebugFormat("__{0}__: {1}: Leave function",
				this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
		}

		public NoticesDocument QueryNews(string userGuid)
		{
			_logger.DebugFormat("__{0}__: {1}: Enter function",
				this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

			List<QueryNewsContentResult> queryResults = _noticesDatabaseUtility.QueryNewsContent(userGuid);

			_logger.DebugFormat("__{0}__: {1}: queryResults length = {2}",
				this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, queryResults?.Count);

			// The announcement version comes from the first Announce row, and the content version
			// from the first row of any other type. With a null result, both versions stay 0 and
			// News is null.
			var announceResult = queryResults?.FirstOrDefault(x => x.Type == NewsType.Announce);
			var otherResults = queryResults?.FirstOrDefault(x => x.Type != NewsType.Announce);

			var result = new NoticesDocument()
			{
				NewsAnnounceContentVersion = announceResult?.Version ?? default(long),
				NewsContentVersion = otherResults?.Version ?? default(long),
				News = queryResults?.Select(x => parseToNewsDTO(x)).ToList()
			};

			_logger.DebugFormat("__{0}__: {1}: Leave function",
				this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			return result;
		}

		private bool hasUpdateItemsByNews(NoticesDocument document, List<long> deleteIDs)
		{
			return document?.News?.Any() == true || deleteIDs?.Any() == true ? true : false;
		}

		private NewsDTO parseToNewsDTO(QueryNewsContentResult dto)
		{
			NewsDTO result = new NewsDTO()
			{
				ID = dto.ID,
				Type = dto.Type,
				Title = string.Empty,
				Content = dto.Content,
				IsRead = dto.IsRead
			};

			// Rows other than the announcement and maintenance time hold JSON content, and the
			// title is read from its Title property. JObject.Parse throws if that content is not a
			// JSON object.
			if (dto.Type != NewsType.Announce && dto.Type != NewsType.LastMaintenanceCompletedTime)
			{
				result.Title = JObject.Parse(dto.Content).Value<string>("Title");
			}

			return result;
		}

		private bool IsEmptyDocuemnt(NoticesDocument noticesDocument)
		{
			// A null document, a null News list and an empty list all count as empty.
			if (noticesDocument != null && noticesDocument.News != null && noticesDocument.News.Count != 0)
			{
				return false;
			}
			return true;
		}

		private NewsDTO GetAnnounceNews(NoticesDocument noticesDocument)
		{
			return noticesDocument.News.FirstOrDefault(news => news.Type == NewsType.Announce);
		}

		private List<NewsDTO> GetProductsNews(NoticesDocument noticesDocument)
		{
			// Only Feature and Hotfix items are taken, each copied into a new NewsDTO.
			var result = noticesDocument.News.Where(news => news.Type == NewsType.Feature || news.Type == NewsType.Hotfix).Select(news => new NewsDTO
			{
				ID = news.ID,
				Type = news.Type,
				Title = news.Title,
				Content = news.Content,
				IsRead = news.IsRead
			});

			return result?.ToList() ?? new List<NewsDTO>();
		}

		private NewsDTO GetLatestMaintenanceTime(NoticesDocument noticesDocument)
		{
			return noticesDocument.News.FirstOrDefault(news => news.Type == NewsType.LastMaintenanceCompletedTime);
		}

		private Tuple<NoticesDocument, List<long>> ComposeLatestNews(NoticesDocument oldDocument, NoticesDocument newDocument)
		{
			var mergedDocument = new NoticesDocument()
			{
				News = new List<NewsDTO>()
			};

			List<long> deleteIDs = new List<long>();

			// When nothing is stored yet, the incoming document is taken whole, versions included,
			// and nothing is deleted.
			if (IsEmptyDocuemnt(oldDocument) && !IsEmptyDocuemnt(newDocument))
			{
				mergedDocument = newDocument;
			}
			else if (!IsEmptyDocuemnt(newDocument))
			{
				// This branch is reached only when both documents have items, so both News lists
				// are non-null here. If the incoming document is empty, the merge stays empty and
				// UpdateNews saves nothing.
				var oldAnnouncement = GetAnnounceNews(oldDocument);
				var newAnnouncement = GetAnnounceNews(newDocument);

				// The announcement is replaced only when the incoming one has text that differs
				// from the stored text. The stored row's ID is then queued for deletion.
				if (!string.IsNullOrEmpty(newAnnouncement?.Content) && 
					!string.Equals(oldAnnouncement?.Content, newAnnouncement.Content))
				{
					mergedDocument.NewsAnnounceContentVersion = newDocument.NewsAnnounceContentVersion;
					mergedDocument.News.Add(newAnnouncement);
					if (oldAnnouncement != null)
					{
						deleteIDs.Add(oldAnnouncement.ID);
					}
				}

				// Example: the stored version is 3 and the incoming version is 5, with two Feature
				// items. Both items are added and version 5 is kept. Every stored Feature or
				// Hotfix ID, plus the stored maintenance entry's ID, is queued for deletion. An
				// equal or lower version leaves product news untouched.
				if (newDocument.NewsContentVersion > oldDocument.NewsContentVersion)
				{
					var newProducts = GetProductsNews(newDocument);

					if (newProducts.Count > 0)
					{
						mergedDocument.NewsContentVersion = newDocument.NewsContentVersion;
						mergedDocument.News.AddRange(newProducts);

						foreach (var products in GetProductsNews(oldDocument))
						{
							deleteIDs.Add(products.ID);
						}

						// The maintenance-time entry is refreshed only together with product news.
						var newMaintenanceTime = GetLatestMaintenanceTime(newDocument);
						mergedDocument.News.Add(newMaintenanceTime);

						var oldMaintenanceTime = GetLatestMaintenanceTime(oldDocument);
						if (oldMaintenanceTime != null)
						{
							deleteIDs.Add(oldMaintenanceTime.ID);
						}
					}
				}
			}

			return Tuple.Create(mergedDocument, deleteIDs);
		}
	}
}
