/*
 * Exposes the notices endpoints under api/notices: a GET that returns a user's news and a POST
 * that marks that user's news as read. Both actions first pass the request model through
 * processNewsRequestViewModel. That method rejects invalid model state and, when no Guid is given,
 * falls back to the signed-in user's Guid. The work is then handed to NoticesService. Failures are
 * logged and turned into REST errors: ArgumentException becomes Invalid, SqlException becomes
 * Database, and anything else becomes Generic.
 */
using LogManager = log4net.LogManager;

using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using AlmeZo.EPAS.Services;
using CALLEDORUtility = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.ViewModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Controllers
{
	/// <summary>
	/// Notices controller
	/// </summary>
	[RoutePrefix("api/notices")]
	public class NoticesController : CalledorBaseApiController
	{
		private readonly log4net.ILog _logger;
		private readonly NoticesService _noticesService;

		/// <summary>
		/// Constructor
		/// </summary>
		public NoticesController()
		{
			_logger = LogManager.GetLogger(typeof(NoticesController));
			_noticesService = new NoticesService();
		}

		#region News
		/// <summary>
		/// Get News
		/// </summary>
		[HttpGet]
		[Route("News")]
		public CALLEDORUtility.ResponseEntity GetNews([FromUri] NewsRequestViewModel vm = null)
		{
			try
			{
				// vm may be null when the query string carries no fields. After this call it holds
				// a Guid, taken from the current user if none was supplied.
				processNewsRequestViewModel(ref vm);

				// A new notices source is created for each request and handed to the service along
				// with the Guid.
				EpasSdkNoticesService _epasService = new EpasSdkNoticesService();
				var viewModel = _noticesService.GetNews(_epasService, vm.Guid);

				return ApiResult(viewModel);
			}
			catch (ArgumentException e)
			{
				// Catches the model-state failure raised by processNewsRequestViewModel. The more
				// specific catches sit above the general Exception handler so that each exception
				// type maps to its own error code.
				_logger.ErrorFormat("__{0}__: {1}: " + "Exception = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.ToString());
				throw this.GenerateRestfulErrorException(CALLEDORUtility.GeneralError.Invalid,
					null);
			}
			catch (SqlException e)
			{
				_logger.ErrorFormat("__{0}__: {1}: " + "Exception = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
				throw this.GenerateRestfulErrorException(CALLEDORUtility.GeneralError.Database, null);
			}
			catch (Exception e)
			{
				_logger.ErrorFormat("__{0}__: {1}: " + "Exception = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.ToString());
				throw this.GenerateRestfulErrorException(CALLEDORUtility.GeneralError.Generic,
					null);
			}
		}

		[HttpPost]
		[Route("News")]
		public CALLEDORUtility.ResponseEntity SetAsRead([FromBody]NewsRequestViewModel vm)
		{
			try
			{
				processNewsRequestViewModel(ref vm);

				// Marks news as read for the resolved Guid, which is the request's own Guid or the
				// signed-in user's.
				_noticesService.SetAsRead(vm.Guid);

				// On success the payload is an empty string.
				return ApiResult(string.Empty);
			}
			catch (ArgumentException e)
			{
				_logger.ErrorFormat("__{0}__: {1}: " + "Exception = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.ToString());
				throw this.GenerateRestfulErrorException(CALLEDORUtility.GeneralError.Invalid, null);
			}
			catch (SqlException e)
			{
				_logger.ErrorFormat("__{0}__: {1}: " + "Exception = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.ToString());
				throw this.GenerateRestfulErrorException(CALLEDORUtility.GeneralError.Database, null);
			}
			catch (Exception e)
			{
				_logger.ErrorFormat("__{0}__: {1}: " + "Exception = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.ToString());
				throw this.GenerateRestfulErrorException(CALLEDORUtility.GeneralError.Generic, null);
			}
		}
		#endregion

		/// <summary>
		/// vm is passed by ref so that a replacement model built here is seen by the caller. The
		/// method throws ArgumentException carrying the first model-state error message. If the
		/// Guid is null, empty or whitespace, the UserGuid of the authenticated CalledorPrincipal
		/// is used instead.
		/// </summary>
		private void processNewsRequestViewModel(ref NewsRequestViewModel vm)
		{
			if (!this.ModelState.IsValid)
				throw new ArgumentException(this.ModelState.Values.SelectMany(v => v.Errors).First().ErrorMessage);

			if (string.IsNullOrWhiteSpace(vm?.Guid))
			{
				CalledorPrincipal principal =
					this.User as CalledorPrincipal;

				WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser userInfo = principal.UserInfo;
				vm = new NewsRequestViewModel() { Guid = userInfo.UserGuid };
			}

		}
	}
}
