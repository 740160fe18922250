/*
 * Client-side proxy calls to a SOAP service in the urn:Manager namespace, covering operations on
 * hosts, system and security-profile settings, sessions and port lists. Each operation comes in
 * three shapes that all hand the same positional argument array to the base
 * SoapHttpClientProtocol: a blocking call through Invoke, a Begin/End pair through BeginInvoke and
 * EndInvoke, and an event-based form through InvokeAsync that reports back through a cached
 * completion callback. The operation name string passed to the base class must equal the
 * synchronous C# method name, because the base class finds that method by name and uses its SOAP
 * and XML attributes as the wire contract for all three shapes. Every remote operation takes sID
 * as its last argument.
 */
namespace DsmApi
{
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System;
	using System.Xml.Serialization;


	public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
				
        /// <summary>
        /// The empty first argument sends an empty SOAPAction header. Wrapped literal style puts
        /// all parameters inside one request element named after the method, in urn:Manager.
        /// XmlElement on the array serializes each id as its own repeated hostIDs element with no
        /// enclosing array element.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void hostUnlock([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string sID) {
			// Invoke blocks until the response arrives. The array must list the arguments in the
			// same order as the method's parameters, because the base class maps them to the
			// parameters by position. The returned array is ignored since the operation has no
			// result, and a SOAP fault surfaces as an exception thrown here.
			this.Invoke("hostUnlock", new object[] {
						hostIDs,
						sID});
		}
		
		/// <summary>
		/// Returns at once; the callback runs when the call completes, and asyncState comes back in
		/// the IAsyncResult. No attributes are needed here because the "hostUnlock" name string
		/// leads the base class to the attributed synchronous method.
		/// </summary>
		public System.IAsyncResult BeginhostUnlock(int[] hostIDs, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("hostUnlock", new object[] {
						hostIDs,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// The result must come from BeginhostUnlock. Any transport error or SOAP fault from the
		/// call is thrown here rather than in the Begin method or the callback.
		/// </summary>
		public void EndhostUnlock(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		/// <summary>
		/// A null userState means the call cannot later be singled out for CancelAsync, and
		/// handlers see null in UserState.
		/// </summary>
		public void hostUnlockAsync(int[] hostIDs, string sID) {
			this.hostUnlockAsync(hostIDs, sID, null);
		}
		
		public void hostUnlockAsync(int[] hostIDs, string sID, object userState) {
			// The delegate is built on first use and kept in the field, so later calls reuse one
			// instance instead of allocating a new one each time.
			if ((this.hostUnlockOperationCompleted == null)) {
				this.hostUnlockOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostUnlockOperationCompleted);
			}
			// InvokeAsync returns immediately. The completion callback is posted to the
			// synchronization context current at this call, so a call started on a UI thread
			// completes on that thread. userState is handed back to handlers and is the key
			// CancelAsync takes.
			this.InvokeAsync("hostUnlock", new object[] {
						hostIDs,
						sID}, this.hostUnlockOperationCompleted, userState);
		}
		
		private void OnhostUnlockOperationCompleted(object arg) {
			// With no subscribers the outcome, including any error, is dropped without being
			// reported.
			if ((this.hostUnlockCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// The operation returns nothing, so the plain AsyncCompletedEventArgs carries only
				// the error, cancelled flag and user state. Failures reach handlers through Error
				// instead of being thrown.
				this.hostUnlockCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// The return attribute names the response element hostCreateReturn that the base class
        /// reads the result from.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostCreateReturn")]
		public HostTransport hostCreate(HostTransport host, string sID) {
			// The host argument is serialized into the request. The object returned is a new
			// instance deserialized from the response, so changes the service makes appear only in
			// the returned value, not in the argument passed in.
			object[] results = this.Invoke("hostCreate", new object[] {
						host,
						sID});
			// Index 0 of the results holds the return value. Any out parameters would follow it,
			// and this operation has none.
			return ((HostTransport)(results[0]));
		}

		/// <summary>
		/// Same wire contract as hostCreate, found through the operation name.
		/// </summary>
		public System.IAsyncResult BeginhostCreate(HostTransport host, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("hostCreate", new object[] {
						host,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// EndInvoke rethrows any failure of the call before the cast is reached.
		/// </summary>
		public HostTransport EndhostCreate(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((HostTransport)(results[0]));
		}

		/// <summary>
		/// Delegates with a null userState.
		/// </summary>
		public void hostCreateAsync(HostTransport host, string sID) {
			this.hostCreateAsync(host, sID, null);
		}

		public void hostCreateAsync(HostTransport host, string sID, object userState) {
			// The cached delegate is shared by every hostCreateAsync call on this instance.
			if ((this.hostCreateOperationCompleted == null)) {
				this.hostCreateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostCreateOperationCompleted);
			}
			// The host object is placed in the argument array as is and serialized on the request
			// path, so changing it after this call returns may change what is sent.
			this.InvokeAsync("hostCreate", new object[] {
						host,
						sID}, this.hostCreateOperationCompleted, userState);
		}
		
		private void OnhostCreateOperationCompleted(object arg) {
			// Skips building event args when no handler is attached.
			if ((this.hostCreateCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// The typed event args receive the raw Results array, so the returned
				// HostTransport reaches handlers through them rather than through the plain
				// AsyncCompletedEventArgs used by operations with no result.
				this.hostCreateCompleted(this, new hostCreateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Same envelope rules as hostUnlock. For example, ids {3, 7} become two ids elements
        /// holding 3 and 7 inside one hostDelete wrapper element.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void hostDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
			// Nothing is returned, so success is signalled only by Invoke returning without an
			// exception.
			this.Invoke("hostDelete", new object[] {
						ids,
						sID});
		}
		
		/// <summary>
		/// ids goes into the argument array ahead of sID, matching the synchronous signature.
		/// </summary>
		public System.IAsyncResult BeginhostDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("hostDelete", new object[] {
						ids,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// Must receive the IAsyncResult from BeginhostDelete; failures are rethrown here.
		/// </summary>
		public void EndhostDelete(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		public void hostDeleteAsync(int[] ids, string sID) {
			this.hostDeleteAsync(ids, sID, null);
		}
		
		/// <summary>
		/// The delegate is created once and reused afterwards.
		/// </summary>
		public void hostDeleteAsync(int[] ids, string sID, object userState) {
			if ((this.hostDeleteOperationCompleted == null)) {
				this.hostDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostDeleteOperationCompleted);
			}
			this.InvokeAsync("hostDelete", new object[] {
						ids,
						sID}, this.hostDeleteOperationCompleted, userState);
		}
		
		private void OnhostDeleteOperationCompleted(object arg) {
			// Handlers attached after the call starts still see its completion, because the check
			// runs only when the call finishes.
			if ((this.hostDeleteCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.hostDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Fetches one host by its integer id; the result is read from the hostRetrieveReturn
        /// element.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostRetrieveReturn")]
		public HostTransport hostRetrieve(int id, string sID) {
			// The int id is boxed into the object array and written as a plain element named id.
			object[] results = this.Invoke("hostRetrieve", new object[] {
						id,
						sID});
			return ((HostTransport)(results[0]));
		}

		/// <summary>
		/// The Begin form shares the synchronous method's contract through the "hostRetrieve" name.
		/// </summary>
		public System.IAsyncResult BeginhostRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("hostRetrieve", new object[] {
						id,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// Index 0 of the EndInvoke results is the deserialized host.
		/// </summary>
		public HostTransport EndhostRetrieve(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((HostTransport)(results[0]));
		}

		public void hostRetrieveAsync(int id, string sID) {
			this.hostRetrieveAsync(id, sID, null);
		}

		/// <summary>
		/// The userState form lets concurrent lookups be told apart in the completion handler.
		/// </summary>
		public void hostRetrieveAsync(int id, string sID, object userState) {
			if ((this.hostRetrieveOperationCompleted == null)) {
				this.hostRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostRetrieveOperationCompleted);
			}
			this.InvokeAsync("hostRetrieve", new object[] {
						id,
						sID}, this.hostRetrieveOperationCompleted, userState);
		}
		
		private void OnhostRetrieveOperationCompleted(object arg) {
			if ((this.hostRetrieveCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// Handlers get the result through the typed args built from Results.
				this.hostRetrieveCompleted(this, new hostRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Looks a host up by a name string rather than by id; the result comes back in
        /// hostRetrieveByNameReturn.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostRetrieveByNameReturn")]
		public HostTransport hostRetrieveByName(string hostname, string sID) {
			// hostname is sent first and sID second, in signature order.
			object[] results = this.Invoke("hostRetrieveByName", new object[] {
						hostname,
						sID});
			return ((HostTransport)(results[0]));
		}

		public System.IAsyncResult BeginhostRetrieveByName(string hostname, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("hostRetrieveByName", new object[] {
						hostname,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// Same cast as the synchronous form after EndInvoke rethrows any failure.
		/// </summary>
		public HostTransport EndhostRetrieveByName(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((HostTransport)(results[0]));
		}

		public void hostRetrieveByNameAsync(string hostname, string sID) {
			this.hostRetrieveByNameAsync(hostname, sID, null);
		}

		/// <summary>
		/// Delegate caching as in the other async forms, in this operation's own field.
		/// </summary>
		public void hostRetrieveByNameAsync(string hostname, string sID, object userState) {
			if ((this.hostRetrieveByNameOperationCompleted == null)) {
				this.hostRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostRetrieveByNameOperationCompleted);
			}
			this.InvokeAsync("hostRetrieveByName", new object[] {
						hostname,
						sID}, this.hostRetrieveByNameOperationCompleted, userState);
		}
		
		private void OnhostRetrieveByNameOperationCompleted(object arg) {
			if ((this.hostRetrieveByNameCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// Results are passed through unchanged to the typed event args.
				this.hostRetrieveByNameCompleted(this, new hostRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// The array return with an XmlElement name means each host arrives as a repeated
        /// hostRetrieveAllReturn element; three such elements yield an array of length 3.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostRetrieveAllReturn")]
		public HostTransport[] hostRetrieveAll(string sID) {
			// sID is the only argument, so the array holds one element.
			object[] results = this.Invoke("hostRetrieveAll", new object[] {
						sID});
			// The cast is to the array type, matching the declared return.
			return ((HostTransport[])(results[0]));
		}

		public System.IAsyncResult BeginhostRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("hostRetrieveAll", new object[] {
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// EndInvoke rethrows failures; the array is then taken from index 0.
		/// </summary>
		public HostTransport[] EndhostRetrieveAll(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((HostTransport[])(results[0]));
		}

		public void hostRetrieveAllAsync(string sID) {
			this.hostRetrieveAllAsync(sID, null);
		}
		
		/// <summary>
		/// Each operation keeps its own cached delegate field, so this one does not share a
		/// callback with the other host calls.
		/// </summary>
		public void hostRetrieveAllAsync(string sID, object userState) {
			if ((this.hostRetrieveAllOperationCompleted == null)) {
				this.hostRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostRetrieveAllOperationCompleted);
			}
			this.InvokeAsync("hostRetrieveAll", new object[] {
						sID}, this.hostRetrieveAllOperationCompleted, userState);
		}
		
		private void OnhostRetrieveAllOperationCompleted(object arg) {
			if ((this.hostRetrieveAllCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// The raw Results go to the typed args for this operation.
				this.hostRetrieveAllCompleted(this, new hostRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Returns a HostStatusTransport, a different type from the HostTransport that the retrieve
        /// calls return, read from hostGetStatusReturn.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostGetStatusReturn")]
		public HostStatusTransport hostGetStatus(int id, string sID) {
			// The id is boxed like in hostRetrieve.
			object[] results = this.Invoke("hostGetStatus", new object[] {
						id,
						sID});
			return ((HostStatusTransport)(results[0]));
		}

		public System.IAsyncResult BeginhostGetStatus(int id, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("hostGetStatus", new object[] {
						id,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// The cast must match the declared return type HostStatusTransport.
		/// </summary>
		public HostStatusTransport EndhostGetStatus(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((HostStatusTransport)(results[0]));
		}

		public void hostGetStatusAsync(int id, string sID) {
			this.hostGetStatusAsync(id, sID, null);
		}
		
		/// <summary>
		/// Completion is routed to OnhostGetStatusOperationCompleted through the cached delegate.
		/// </summary>
		public void hostGetStatusAsync(int id, string sID, object userState) {
			if ((this.hostGetStatusOperationCompleted == null)) {
				this.hostGetStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostGetStatusOperationCompleted);
			}
			this.InvokeAsync("hostGetStatus", new object[] {
						id,
						sID}, this.hostGetStatusOperationCompleted, userState);
		}
		
		private void OnhostGetStatusOperationCompleted(object arg) {
			if ((this.hostGetStatusCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// Typed args carry the status result to handlers.
				this.hostGetStatusCompleted(this, new hostGetStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Sends settings as repeated editableSettings elements with no result returned; failures
        /// arrive only as exceptions.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void systemSettingSet([System.Xml.Serialization.XmlElementAttribute("editableSettings")] EditableSettingTransport[] editableSettings, string sID) {
			// The settings array is serialized in full into the request.
			this.Invoke("systemSettingSet", new object[] {
						editableSettings,
						sID});
		}
		
		public System.IAsyncResult BeginsystemSettingSet(EditableSettingTransport[] editableSettings, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("systemSettingSet", new object[] {
						editableSettings,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// Failures of the set call are rethrown here.
		/// </summary>
		public void EndsystemSettingSet(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		public void systemSettingSetAsync(EditableSettingTransport[] editableSettings, string sID) {
			this.systemSettingSetAsync(editableSettings, sID, null);
		}
		
		/// <summary>
		/// Standard lazy creation of the completion delegate.
		/// </summary>
		public void systemSettingSetAsync(EditableSettingTransport[] editableSettings, string sID, object userState) {
			if ((this.systemSettingSetOperationCompleted == null)) {
				this.systemSettingSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsystemSettingSetOperationCompleted);
			}
			this.InvokeAsync("systemSettingSet", new object[] {
						editableSettings,
						sID}, this.systemSettingSetOperationCompleted, userState);
		}
		
		private void OnsystemSettingSetOperationCompleted(object arg) {
			if ((this.systemSettingSetCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// No result, so only error, cancellation and user state are reported.
				this.systemSettingSetCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Each requested key is sent as a repeated keys element with its enum value written as
        /// text; stored settings come back in repeated systemSettingGetReturn elements.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("systemSettingGetReturn")]
		public EditableSettingStoredTransport[] systemSettingGet([System.Xml.Serialization.XmlElementAttribute("keys")] EnumEditableSettingKey[] keys, string sID) {
			// keys is sent before sID, in signature order.
			object[] results = this.Invoke("systemSettingGet", new object[] {
						keys,
						sID});
			return ((EditableSettingStoredTransport[])(results[0]));
		}

		public System.IAsyncResult BeginsystemSettingGet(EnumEditableSettingKey[] keys, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("systemSettingGet", new object[] {
						keys,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// The array at index 0 is the list of stored settings.
		/// </summary>
		public EditableSettingStoredTransport[] EndsystemSettingGet(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((EditableSettingStoredTransport[])(results[0]));
		}

		public void systemSettingGetAsync(EnumEditableSettingKey[] keys, string sID) {
			this.systemSettingGetAsync(keys, sID, null);
		}

		/// <summary>
		/// Cached delegate for the systemSettingGet completion.
		/// </summary>
		public void systemSettingGetAsync(EnumEditableSettingKey[] keys, string sID, object userState) {
			if ((this.systemSettingGetOperationCompleted == null)) {
				this.systemSettingGetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsystemSettingGetOperationCompleted);
			}
			this.InvokeAsync("systemSettingGet", new object[] {
						keys,
						sID}, this.systemSettingGetOperationCompleted, userState);
		}
		
		private void OnsystemSettingGetOperationCompleted(object arg) {
			if ((this.systemSettingGetCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// The typed args receive the Results array holding the settings.
				this.systemSettingGetCompleted(this, new systemSettingGetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Like systemSettingSet but scoped by securityProfileID, which is written as a plain
        /// element before the repeated editableSettings elements.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void securityProfileSettingSet(int securityProfileID, [System.Xml.Serialization.XmlElementAttribute("editableSettings")] EditableSettingTransport[] editableSettings, string sID) {
			// Three arguments: the order profile id, settings, sID must match the parameter list
			// for positional mapping.
			this.Invoke("securityProfileSettingSet", new object[] {
						securityProfileID,
						editableSettings,
						sID});
		}
		
		/// <summary>
		/// Argument order matches the synchronous method.
		/// </summary>
		public System.IAsyncResult BeginsecurityProfileSettingSet(int securityProfileID, EditableSettingTransport[] editableSettings, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("securityProfileSettingSet", new object[] {
						securityProfileID,
						editableSettings,
						sID}, callback, asyncState);
		}
		
		public void EndsecurityProfileSettingSet(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		public void securityProfileSettingSetAsync(int securityProfileID, EditableSettingTransport[] editableSettings, string sID) {
			this.securityProfileSettingSetAsync(securityProfileID, editableSettings, sID, null);
		}
		
		/// <summary>
		/// Lazy delegate creation as in the other async forms.
		/// </summary>
		public void securityProfileSettingSetAsync(int securityProfileID, EditableSettingTransport[] editableSettings, string sID, object userState) {
			if ((this.securityProfileSettingSetOperationCompleted == null)) {
				this.securityProfileSettingSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileSettingSetOperationCompleted);
			}
			this.InvokeAsync("securityProfileSettingSet", new object[] {
						securityProfileID,
						editableSettings,
						sID}, this.securityProfileSettingSetOperationCompleted, userState);
		}
		
		private void OnsecurityProfileSettingSetOperationCompleted(object arg) {
			if ((this.securityProfileSettingSetCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// Reports completion without a result value.
				this.securityProfileSettingSetCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Sends a profile id plus repeated keys elements; nothing is returned.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void securityProfileSettingClear(int securityProfileID, [System.Xml.Serialization.XmlElementAttribute("keys")] EnumEditableSettingKey[] keys, string sID) {
			// The profile id is boxed ahead of keys and sID.
			this.Invoke("securityProfileSettingClear", new object[] {
						securityProfileID,
						keys,
						sID});
		}
		
		public System.IAsyncResult BeginsecurityProfileSettingClear(int securityProfileID, EnumEditableSettingKey[] keys, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("securityProfileSettingClear", new object[] {
						securityProfileID,
						keys,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// Any failure of the clear call is rethrown here.
		/// </summary>
		public void EndsecurityProfileSettingClear(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		public void securityProfileSettingClearAsync(int securityProfileID, EnumEditableSettingKey[] keys, string sID) {
			this.securityProfileSettingClearAsync(securityProfileID, keys, sID, null);
		}
		
		/// <summary>
		/// Cached delegate for the clear completion.
		/// </summary>
		public void securityProfileSettingClearAsync(int securityProfileID, EnumEditableSettingKey[] keys, string sID, object userState) {
			if ((this.securityProfileSettingClearOperationCompleted == null)) {
				this.securityProfileSettingClearOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileSettingClearOperationCompleted);
			}
			this.InvokeAsync("securityProfileSettingClear", new object[] {
						securityProfileID,
						keys,
						sID}, this.securityProfileSettingClearOperationCompleted, userState);
		}
		
		private void OnsecurityProfileSettingClearOperationCompleted(object arg) {
			if ((this.securityProfileSettingClearCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.securityProfileSettingClearCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Reads stored settings for one profile and the given keys from repeated
        /// securityProfileSettingGetReturn elements.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityProfileSettingGetReturn")]
		public EditableSettingStoredTransport[] securityProfileSettingGet(int securityProfileID, [System.Xml.Serialization.XmlElementAttribute("keys")] EnumEditableSettingKey[] keys, string sID) {
			// Same three-argument ordering as the set and clear calls.
			object[] results = this.Invoke("securityProfileSettingGet", new object[] {
						securityProfileID,
						keys,
						sID});
			return ((EditableSettingStoredTransport[])(results[0]));
		}

		public System.IAsyncResult BeginsecurityProfileSettingGet(int securityProfileID, EnumEditableSettingKey[] keys, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("securityProfileSettingGet", new object[] {
						securityProfileID,
						keys,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// Index 0 holds the settings array.
		/// </summary>
		public EditableSettingStoredTransport[] EndsecurityProfileSettingGet(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((EditableSettingStoredTransport[])(results[0]));
		}

		public void securityProfileSettingGetAsync(int securityProfileID, EnumEditableSettingKey[] keys, string sID) {
			this.securityProfileSettingGetAsync(securityProfileID, keys, sID, null);
		}

		/// <summary>
		/// Cached delegate for this operation's completion.
		/// </summary>
		public void securityProfileSettingGetAsync(int securityProfileID, EnumEditableSettingKey[] keys, string sID, object userState) {
			if ((this.securityProfileSettingGetOperationCompleted == null)) {
				this.securityProfileSettingGetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileSettingGetOperationCompleted);
			}
			this.InvokeAsync("securityProfileSettingGet", new object[] {
						securityProfileID,
						keys,
						sID}, this.securityProfileSettingGetOperationCompleted, userState);
		}
		
		private void OnsecurityProfileSettingGetOperationCompleted(object arg) {
			if ((this.securityProfileSettingGetCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// The Results array goes to the typed event args.
				this.securityProfileSettingGetCompleted(this, new securityProfileSettingGetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Sends only sID, and nothing is returned.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void endSession(string sID) {
			// The one-element array holds just sID.
			this.Invoke("endSession", new object[] {
						sID});
		}
		
		public System.IAsyncResult BeginendSession(string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("endSession", new object[] {
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// Rethrows any failure of the endSession call.
		/// </summary>
		public void EndendSession(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		public void endSessionAsync(string sID) {
			this.endSessionAsync(sID, null);
		}

		/// <summary>
		/// Completion goes through a delegate cached on first use.
		/// </summary>
		public void endSessionAsync(string sID, object userState) {
			if ((this.endSessionOperationCompleted == null)) {
				this.endSessionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnendSessionOperationCompleted);
			}
			this.InvokeAsync("endSession", new object[] {
						sID}, this.endSessionOperationCompleted, userState);
		}
		
		private void OnendSessionOperationCompleted(object arg) {
			if ((this.endSessionCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// Reports only error, cancellation and user state.
				this.endSessionCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// ids are sent as repeated ids elements, as in hostDelete.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void portListDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
			// No result; success means Invoke returned without throwing.
			this.Invoke("portListDelete", new object[] {
						ids,
						sID});
		}
		
		public System.IAsyncResult BeginportListDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("portListDelete", new object[] {
						ids,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// Must get the IAsyncResult from BeginportListDelete.
		/// </summary>
		public void EndportListDelete(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		public void portListDeleteAsync(int[] ids, string sID) {
			this.portListDeleteAsync(ids, sID, null);
		}
		
		/// <summary>
		/// Cached delegate for the portListDelete completion.
		/// </summary>
		public void portListDeleteAsync(int[] ids, string sID, object userState) {
			if ((this.portListDeleteOperationCompleted == null)) {
				this.portListDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnportListDeleteOperationCompleted);
			}
			this.InvokeAsync("portListDelete", new object[] {
						ids,
						sID}, this.portListDeleteOperationCompleted, userState);
		}
		
		private void OnportListDeleteOperationCompleted(object arg) {
			if ((this.portListDeleteCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.portListDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
        /// <summary>
        /// Sends a port list and reads the saved version back from portListSaveReturn.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("portListSaveReturn")]
		public PortListTransport portListSave(PortListTransport pl, string sID) {
			// The returned port list is a new deserialized object, separate from pl.
			object[] results = this.Invoke("portListSave", new object[] {
						pl,
						sID});
			return ((PortListTransport)(results[0]));
		}

		public System.IAsyncResult BeginportListSave(PortListTransport pl, string sID, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("portListSave", new object[] {
						pl,
						sID}, callback, asyncState);
		}
		
		/// <summary>
		/// The cast to PortListTransport follows the rethrow of any failure in EndInvoke.
		/// </summary>
		public PortListTransport EndportListSave(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((PortListTransport)(results[0]));
		}

		public void portListSaveAsync(PortListTransport pl, string sID) {
			this.portListSaveAsync(pl, sID, null);
		}

		/// <summary>
		/// The completion delegate is cached in this operation's field on first use.
		/// </summary>
		public void portListSaveAsync(PortListTransport pl, string sID, object userState) {
			if ((this.portListSaveOperationCompleted == null)) {
				this.portListSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnportListSaveOperationCompleted);
			}
			// Starts the save without blocking; the outcome comes back through the cached delegate
			// on the captured context.
			this.InvokeAsync("portListSave", new object[] {
						pl,
						sID}, this.portListSaveOperationCompleted, userState);
		}
	}
}
