/*
 * Client-side proxy calls that turn local method calls into SOAP document/literal requests against
 * the urn:Manager service, and turn the replies back into typed transport objects. Each remote
 * operation comes in three forms, all built on the base SoapHttpClientProtocol: a blocking call
 * through Invoke, a Begin/End pair through BeginInvoke and EndInvoke, and ...Async overloads
 * through InvokeAsync that report back through a Completed event. The Async form shares one
 * SendOrPostCallback field per operation, created on first use and reused by later calls. Every
 * operation takes sID as its last argument, and the order of items in each object[] must match the
 * order of the method's parameters.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace DsmApi
{
    /// <remarks/>
    public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        /// <summary>
        /// Runs when InvokeAsync finishes an application type save. The base class passes an
        /// InvokeCompletedEventArgs typed as object, so it is cast back, and its Results, Error,
        /// Cancelled flag and UserState are wrapped in the operation-specific event args. When
        /// nothing is subscribed to applicationTypeSaveCompleted, the outcome is dropped, including
        /// any Error.
        /// </summary>
        private void OnapplicationTypeSaveOperationCompleted(object arg) { if ((this.applicationTypeSaveCompleted != null)) { System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg)); this.applicationTypeSaveCompleted(this, new applicationTypeSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState)); } }

        /// <summary>
        /// Document/literal wrapped binding: id and sID are sent as child elements of a wrapper
        /// named after the operation in the urn:Manager namespace, and the reply is read from the
        /// same namespace. The empty first argument sends an empty SOAPAction header. These
        /// settings fix the wire format, so they must match the service description exactly.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("applicationTypeRetrieveReturn")]
        public ApplicationTypeTransport applicationTypeRetrieve(int id, string sID)
        {
            // Invoke serializes the array items in order, posts the request and blocks the calling
            // thread until the reply arrives. A SOAP fault from the server comes out of this call
            // as an exception, not as a return value.
            object[] results = this.Invoke("applicationTypeRetrieve", new object[] {
                        id,
                        sID});
            // The operation's return value is always at index 0 of the results array. If that slot
            // is null, the cast passes the null through, so callers must check before use.
            return ((ApplicationTypeTransport)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginapplicationTypeRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState)
        {
            // Starts the same request without blocking and returns at once. The callback is not
            // marshalled to the caller's synchronization context, unlike the callbacks of the
            // Async overloads, and asyncState travels with the returned IAsyncResult.
            return this.BeginInvoke("applicationTypeRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public ApplicationTypeTransport EndapplicationTypeRetrieve(System.IAsyncResult asyncResult)
        {
            // This needs the IAsyncResult from BeginapplicationTypeRetrieve. It waits if the call
            // is still running and rethrows any error raised during it, so every Begin call should
            // be paired with exactly one End call.
            object[] results = this.EndInvoke(asyncResult);
            return ((ApplicationTypeTransport)(results[0]));
        }

        /// <remarks/>
        public void applicationTypeRetrieveAsync(int id, string sID)
        {
            // Passes a null userState, so the completion event gets no token for telling
            // overlapping calls apart.
            this.applicationTypeRetrieveAsync(id, sID, null);
        }

        /// <remarks/>
        public void applicationTypeRetrieveAsync(int id, string sID, object userState)
        {
            // The callback delegate is built once and then kept in the field, so repeated async
            // calls reuse one SendOrPostCallback instead of allocating a new one each time.
            if ((this.applicationTypeRetrieveOperationCompleted == null))
            {
                this.applicationTypeRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnapplicationTypeRetrieveOperationCompleted);
            }
            // InvokeAsync captures the caller's synchronization context and posts the completion
            // callback back to it, for example to the UI thread in a forms application. userState
            // comes back unchanged in the event args and is the key CancelAsync uses.
            this.InvokeAsync("applicationTypeRetrieve", new object[] {
                        id,
                        sID}, this.applicationTypeRetrieveOperationCompleted, userState);
        }

        /// <summary>
        /// Converts the raw completion into the typed applicationTypeRetrieveCompletedEventArgs.
        /// Handlers should read Error and Cancelled before touching the result, because the results
        /// array holds nothing usable after a failure.
        /// </summary>
        private void OnapplicationTypeRetrieveOperationCompleted(object arg)
        {
            if ((this.applicationTypeRetrieveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.applicationTypeRetrieveCompleted(this, new applicationTypeRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Same binding as the id lookup, but the wrapper carries a name element in place of the
        /// numeric id. The return element name here must match the one the service puts in its
        /// reply.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("applicationTypeRetrieveByNameReturn")]
        public ApplicationTypeTransport applicationTypeRetrieveByName(string name, string sID)
        {
            // Looks the entry up by name instead of by numeric id. The proxy adds no checks, so a
            // null or empty name goes to the server as given and the server decides the outcome.
            object[] results = this.Invoke("applicationTypeRetrieveByName", new object[] {
                        name,
                        sID});
            return ((ApplicationTypeTransport)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginapplicationTypeRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState)
        {
            // This is the non-blocking form of the name lookup. The string passed as the operation
            // name must stay identical to the synchronous form's name so that the same method
            // metadata is used.
            return this.BeginInvoke("applicationTypeRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public ApplicationTypeTransport EndapplicationTypeRetrieveByName(System.IAsyncResult asyncResult)
        {
            // Rethrows any failure from the name lookup. The result is read from index 0 exactly
            // as in the blocking call.
            object[] results = this.EndInvoke(asyncResult);
            return ((ApplicationTypeTransport)(results[0]));
        }

        /// <remarks/>
        public void applicationTypeRetrieveByNameAsync(string name, string sID)
        {
            // This overload is kept for callers that do not need to correlate completions.
            this.applicationTypeRetrieveByNameAsync(name, sID, null);
        }

        /// <remarks/>
        public void applicationTypeRetrieveByNameAsync(string name, string sID, object userState)
        {
            // The lazy initialization here mirrors the other operations. Each operation keeps its
            // own callback field, so completions of different operations never share a handler.
            if ((this.applicationTypeRetrieveByNameOperationCompleted == null))
            {
                this.applicationTypeRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnapplicationTypeRetrieveByNameOperationCompleted);
            }
            // The completion for this call goes to applicationTypeRetrieveByNameCompleted, never
            // to the completion events of the other operations.
            this.InvokeAsync("applicationTypeRetrieveByName", new object[] {
                        name,
                        sID}, this.applicationTypeRetrieveByNameOperationCompleted, userState);
        }

        /// <summary>
        /// The event is read twice, once in the null check and once in the call, so a handler
        /// removed between the two reads could leave a null delegate.
        /// </summary>
        private void OnapplicationTypeRetrieveByNameOperationCompleted(object arg)
        {
            if ((this.applicationTypeRetrieveByNameCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.applicationTypeRetrieveByNameCompleted(this, new applicationTypeRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// This operation has no id or name parameter. The wrapper carries only sID, and the reply
        /// element holds the whole collection.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("applicationTypeRetrieveAllReturn")]
        public ApplicationTypeTransport[] applicationTypeRetrieveAll(string sID)
        {
            // The single-item array carries just sID. The ordering rule still applies if
            // parameters are ever added.
            object[] results = this.Invoke("applicationTypeRetrieveAll", new object[] {
                        sID});
            // The cast passes a null results[0] through as a null array, so callers should guard
            // before iterating.
            return ((ApplicationTypeTransport[])(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginapplicationTypeRetrieveAll(string sID, System.AsyncCallback callback, object asyncState)
        {
            // The array needs only one item because sID is the sole input.
            return this.BeginInvoke("applicationTypeRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public ApplicationTypeTransport[] EndapplicationTypeRetrieveAll(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            // This returns the same array type as the blocking call, so code can switch between
            // the two without changing how it handles the result.
            return ((ApplicationTypeTransport[])(results[0]));
        }

        /// <remarks/>
        public void applicationTypeRetrieveAllAsync(string sID)
        {
            // Fire-and-forget overload: without userState, a handler cannot tell two overlapping
            // retrieve-all calls apart.
            this.applicationTypeRetrieveAllAsync(sID, null);
        }

        /// <remarks/>
        public void applicationTypeRetrieveAllAsync(string sID, object userState)
        {
            // The field is checked and assigned without a lock. Two threads racing here would at
            // worst each build an equivalent delegate.
            if ((this.applicationTypeRetrieveAllOperationCompleted == null))
            {
                this.applicationTypeRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnapplicationTypeRetrieveAllOperationCompleted);
            }
            // The collection reaches handlers through applicationTypeRetrieveAllCompletedEventArgs
            // and is built from invokeArgs.Results.
            this.InvokeAsync("applicationTypeRetrieveAll", new object[] {
                        sID}, this.applicationTypeRetrieveAllOperationCompleted, userState);
        }

        /// <summary>
        /// Raises the typed completion event for the retrieve-all call and forwards Error so that
        /// handlers can see a failed request.
        /// </summary>
        private void OnapplicationTypeRetrieveAllOperationCompleted(object arg)
        {
            if ((this.applicationTypeRetrieveAllCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.applicationTypeRetrieveAllCompleted(this, new applicationTypeRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// This is a void operation, so there is no return attribute. The XmlElementAttribute on
        /// ids writes each id as its own repeated ids element inside the request wrapper, without a
        /// surrounding container element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void firewallRuleDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID)
        {
            // The results array is not used. Success is shown only by the call returning without
            // an exception, and an empty ids array sends no ids elements.
            this.Invoke("firewallRuleDelete", new object[] {
                        ids,
                        sID});
        }

        /// <remarks/>
        public System.IAsyncResult BeginfirewallRuleDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState)
        {
            // Starts the delete without blocking. Because the ids array is passed by reference,
            // changing it before the request is serialized could change what gets sent.
            return this.BeginInvoke("firewallRuleDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public void EndfirewallRuleDelete(System.IAsyncResult asyncResult)
        {
            // EndInvoke is still needed even though nothing is returned, because it is where a
            // failed delete is rethrown to the caller.
            this.EndInvoke(asyncResult);
        }

        /// <remarks/>
        public void firewallRuleDeleteAsync(int[] ids, string sID)
        {
            // Forwards to the three-argument overload with a null user state.
            this.firewallRuleDeleteAsync(ids, sID, null);
        }

        /// <remarks/>
        public void firewallRuleDeleteAsync(int[] ids, string sID, object userState)
        {
            // This delete operation has its own cached callback, kept separate from the firewall
            // save and retrieve callbacks.
            if ((this.firewallRuleDeleteOperationCompleted == null))
            {
                this.firewallRuleDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfirewallRuleDeleteOperationCompleted);
            }
            // The ids array and sID keep the same order as in the blocking delete.
            this.InvokeAsync("firewallRuleDelete", new object[] {
                        ids,
                        sID}, this.firewallRuleDeleteOperationCompleted, userState);
        }

        /// <summary>
        /// This completion handler is for the firewall rule delete started through the Async
        /// overloads.
        /// </summary>
        private void OnfirewallRuleDeleteOperationCompleted(object arg)
        {
            if ((this.firewallRuleDeleteCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Void operations have no Results to carry, so the plain AsyncCompletedEventArgs
                // is used and handlers receive only Error, Cancelled and UserState.
                this.firewallRuleDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// The rule object is sent as the fr element, and the reply element named below carries the
        /// server's copy back.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("firewallRuleSaveReturn")]
        public FirewallRuleTransport firewallRuleSave(FirewallRuleTransport fr, string sID)
        {
            // XmlSerializer builds the request from fr's serializable members. The object returned
            // at index 0 is a new deserialized instance, separate from fr, and fr itself is not
            // updated by the call.
            object[] results = this.Invoke("firewallRuleSave", new object[] {
                        fr,
                        sID});
            return ((FirewallRuleTransport)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginfirewallRuleSave(FirewallRuleTransport fr, string sID, System.AsyncCallback callback, object asyncState)
        {
            // The save request is queued with fr as given. Edits made to fr before serialization
            // runs may be included in the request.
            return this.BeginInvoke("firewallRuleSave", new object[] {
                        fr,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public FirewallRuleTransport EndfirewallRuleSave(System.IAsyncResult asyncResult)
        {
            // The returned rule is a new instance built from the reply, as in the blocking save.
            object[] results = this.EndInvoke(asyncResult);
            return ((FirewallRuleTransport)(results[0]));
        }

        /// <remarks/>
        public void firewallRuleSaveAsync(FirewallRuleTransport fr, string sID)
        {
            // Forwards with a null user state. The saved rule reaches handlers only through
            // firewallRuleSaveCompletedEventArgs.
            this.firewallRuleSaveAsync(fr, sID, null);
        }

        /// <remarks/>
        public void firewallRuleSaveAsync(FirewallRuleTransport fr, string sID, object userState)
        {
            // The cached callback for the save is created on first use and reused by every later
            // save.
            if ((this.firewallRuleSaveOperationCompleted == null))
            {
                this.firewallRuleSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfirewallRuleSaveOperationCompleted);
            }
            // The completion is posted to the context captured at this point, not to the thread
            // that finishes the HTTP exchange.
            this.InvokeAsync("firewallRuleSave", new object[] {
                        fr,
                        sID}, this.firewallRuleSaveOperationCompleted, userState);
        }

        /// <summary>
        /// Wraps the save's result array in the typed event args so that handlers can read the
        /// stored rule.
        /// </summary>
        private void OnfirewallRuleSaveOperationCompleted(object arg)
        {
            if ((this.firewallRuleSaveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.firewallRuleSaveCompleted(this, new firewallRuleSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Lookup of a single firewall rule by its numeric id, using the same wrapped binding as
        /// the other operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("firewallRuleRetrieveReturn")]
        public FirewallRuleTransport firewallRuleRetrieve(int id, string sID)
        {
            // No range check is made on id. Zero or a negative value is sent as is, and the
            // server's reply, or its fault, decides the result.
            object[] results = this.Invoke("firewallRuleRetrieve", new object[] {
                        id,
                        sID});
            // The element read here is named by the return attribute above. Renaming one side
            // without the other would leave this slot null.
            return ((FirewallRuleTransport)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginfirewallRuleRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState)
        {
            // Non-blocking form of the id lookup. The result must be collected with
            // EndfirewallRuleRetrieve.
            return this.BeginInvoke("firewallRuleRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public FirewallRuleTransport EndfirewallRuleRetrieve(System.IAsyncResult asyncResult)
        {
            // EndInvoke blocks until the reply arrives if it has not yet, then the result is cast
            // as in the synchronous form.
            object[] results = this.EndInvoke(asyncResult);
            return ((FirewallRuleTransport)(results[0]));
        }

        /// <remarks/>
        public void firewallRuleRetrieveAsync(int id, string sID)
        {
            // This overload exists for callers that have no state to pass along with the call.
            this.firewallRuleRetrieveAsync(id, sID, null);
        }

        /// <remarks/>
        public void firewallRuleRetrieveAsync(int id, string sID, object userState)
        {
            // Each operation uses its own field, so registering this callback does not affect the
            // other firewall calls.
            if ((this.firewallRuleRetrieveOperationCompleted == null))
            {
                this.firewallRuleRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfirewallRuleRetrieveOperationCompleted);
            }
            // The id is serialized as an int element. The userState argument is not sent to the
            // server.
            this.InvokeAsync("firewallRuleRetrieve", new object[] {
                        id,
                        sID}, this.firewallRuleRetrieveOperationCompleted, userState);
        }

        /// <summary>
        /// Handlers attached to firewallRuleRetrieveCompleted receive the rule, or the error, from
        /// this lookup.
        /// </summary>
        private void OnfirewallRuleRetrieveOperationCompleted(object arg)
        {
            if ((this.firewallRuleRetrieveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.firewallRuleRetrieveCompleted(this, new firewallRuleRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Name-based firewall rule lookup. The request wrapper holds name and sID in that order.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("firewallRuleRetrieveByNameReturn")]
        public FirewallRuleTransport firewallRuleRetrieveByName(string name, string sID)
        {
            // A name with no match is reported however the server chooses, either as an empty
            // result or as a fault, both of which surface here.
            object[] results = this.Invoke("firewallRuleRetrieveByName", new object[] {
                        name,
                        sID});
            return ((FirewallRuleTransport)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginfirewallRuleRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState)
        {
            // The Begin form takes the same two inputs plus the APM callback and state, which are
            // not sent to the server.
            return this.BeginInvoke("firewallRuleRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public FirewallRuleTransport EndfirewallRuleRetrieveByName(System.IAsyncResult asyncResult)
        {
            // Reads the rule from index 0 after the asynchronous name lookup completes.
            object[] results = this.EndInvoke(asyncResult);
            return ((FirewallRuleTransport)(results[0]));
        }

        /// <remarks/>
        public void firewallRuleRetrieveByNameAsync(string name, string sID)
        {
            // Forwards to the userState overload with null.
            this.firewallRuleRetrieveByNameAsync(name, sID, null);
        }

        /// <remarks/>
        public void firewallRuleRetrieveByNameAsync(string name, string sID, object userState)
        {
            // This callback field is created lazily, the same way as for every other operation in
            // the class.
            if ((this.firewallRuleRetrieveByNameOperationCompleted == null))
            {
                this.firewallRuleRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfirewallRuleRetrieveByNameOperationCompleted);
            }
            // The name lookup's completion is routed to the operation's own Completed event.
            this.InvokeAsync("firewallRuleRetrieveByName", new object[] {
                        name,
                        sID}, this.firewallRuleRetrieveByNameOperationCompleted, userState);
        }

        /// <summary>
        /// Handlers should check Error before reading the result from the event args.
        /// </summary>
        private void OnfirewallRuleRetrieveByNameOperationCompleted(object arg)
        {
            if ((this.firewallRuleRetrieveByNameCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.firewallRuleRetrieveByNameCompleted(this, new firewallRuleRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Bulk read of all firewall rules, identified only by sID.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("firewallRuleRetrieveAllReturn")]
        public FirewallRuleTransport[] firewallRuleRetrieveAll(string sID)
        {
            // The whole rule set comes back in a single reply, so its size grows with the number
            // of rules the server holds.
            object[] results = this.Invoke("firewallRuleRetrieveAll", new object[] {
                        sID});
            return ((FirewallRuleTransport[])(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginfirewallRuleRetrieveAll(string sID, System.AsyncCallback callback, object asyncState)
        {
            // The asynchronous bulk read avoids blocking the caller while a possibly large reply
            // downloads.
            return this.BeginInvoke("firewallRuleRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public FirewallRuleTransport[] EndfirewallRuleRetrieveAll(System.IAsyncResult asyncResult)
        {
            // The cast can pass through a null array. Callers should not assume an empty list.
            object[] results = this.EndInvoke(asyncResult);
            return ((FirewallRuleTransport[])(results[0]));
        }

        /// <remarks/>
        public void firewallRuleRetrieveAllAsync(string sID)
        {
            // The convenience overload drops userState.
            this.firewallRuleRetrieveAllAsync(sID, null);
        }

        /// <remarks/>
        public void firewallRuleRetrieveAllAsync(string sID, object userState)
        {
            // Initialized on first use, as with the application type retrieve-all callback.
            if ((this.firewallRuleRetrieveAllOperationCompleted == null))
            {
                this.firewallRuleRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfirewallRuleRetrieveAllOperationCompleted);
            }
            // Only sID goes in the request, and userState stays on the client.
            this.InvokeAsync("firewallRuleRetrieveAll", new object[] {
                        sID}, this.firewallRuleRetrieveAllOperationCompleted, userState);
        }

        /// <summary>
        /// Raises the bulk-read event with the rule array wrapped in the typed args.
        /// </summary>
        private void OnfirewallRuleRetrieveAllOperationCompleted(object arg)
        {
            if ((this.firewallRuleRetrieveAllCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.firewallRuleRetrieveAllCompleted(this, new firewallRuleRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// DPI rule deletion has the same shape as the firewall delete: each id is a repeated ids
        /// element in the wrapper, and there is no return value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DPIRuleDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID)
        {
            // The result is ignored. A missing or invalid id can only show up as an exception from
            // this call.
            this.Invoke("DPIRuleDelete", new object[] {
                        ids,
                        sID});
        }

        /// <remarks/>
        public System.IAsyncResult BeginDPIRuleDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState)
        {
            // Begin form of the DPI delete. The ids array and sID are serialized when the request
            // is sent.
            return this.BeginInvoke("DPIRuleDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public void EndDPIRuleDelete(System.IAsyncResult asyncResult)
        {
            // Called only to finish the operation and surface any error, since the delete returns
            // no value.
            this.EndInvoke(asyncResult);
        }

        /// <remarks/>
        public void DPIRuleDeleteAsync(int[] ids, string sID)
        {
            // Passes null as userState.
            this.DPIRuleDeleteAsync(ids, sID, null);
        }

        /// <remarks/>
        public void DPIRuleDeleteAsync(int[] ids, string sID, object userState)
        {
            // The DPI delete keeps its own callback field, separate from the firewall delete
            // callback.
            if ((this.DPIRuleDeleteOperationCompleted == null))
            {
                this.DPIRuleDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDPIRuleDeleteOperationCompleted);
            }
            // The completion is raised through DPIRuleDeleteCompleted on the captured context.
            this.InvokeAsync("DPIRuleDelete", new object[] {
                        ids,
                        sID}, this.DPIRuleDeleteOperationCompleted, userState);
        }

        /// <summary>
        /// Raises the DPI delete completion for handlers of the Async overloads.
        /// </summary>
        private void OnDPIRuleDeleteOperationCompleted(object arg)
        {
            if ((this.DPIRuleDeleteCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // No Results exist for a void call, so the base AsyncCompletedEventArgs carries
                // only error, cancellation and state.
                this.DPIRuleDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// The save takes its rule through the parameter ipsf, and that name becomes the request
        /// element, so renaming the parameter changes the wire format.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DPIRuleSaveReturn")]
        public DPIRuleTransport DPIRuleSave(DPIRuleTransport ipsf, string sID)
        {
            // The argument order ipsf, then sID, has to match the parameter order. The returned
            // rule is a fresh instance, and ipsf is not modified.
            object[] results = this.Invoke("DPIRuleSave", new object[] {
                        ipsf,
                        sID});
            return ((DPIRuleTransport)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginDPIRuleSave(DPIRuleTransport ipsf, string sID, System.AsyncCallback callback, object asyncState)
        {
            // Starts the DPI save asynchronously with the same payload as the blocking call.
            return this.BeginInvoke("DPIRuleSave", new object[] {
                        ipsf,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public DPIRuleTransport EndDPIRuleSave(System.IAsyncResult asyncResult)
        {
            // Retrieves the saved DPI rule, or rethrows the save's failure.
            object[] results = this.EndInvoke(asyncResult);
            return ((DPIRuleTransport)(results[0]));
        }

        /// <remarks/>
        public void DPIRuleSaveAsync(DPIRuleTransport ipsf, string sID)
        {
            // Convenience overload that passes a null user state.
            this.DPIRuleSaveAsync(ipsf, sID, null);
        }

        /// <remarks/>
        public void DPIRuleSaveAsync(DPIRuleTransport ipsf, string sID, object userState)
        {
            // The lazy setup means the first async save allocates the delegate and later saves
            // reuse it.
            if ((this.DPIRuleSaveOperationCompleted == null))
            {
                this.DPIRuleSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDPIRuleSaveOperationCompleted);
            }
            // The payload and sID travel to the server, and userState is kept locally for the
            // completion event.
            this.InvokeAsync("DPIRuleSave", new object[] {
                        ipsf,
                        sID}, this.DPIRuleSaveOperationCompleted, userState);
        }

        /// <summary>
        /// Hands the save result to subscribers of DPIRuleSaveCompleted.
        /// </summary>
        private void OnDPIRuleSaveOperationCompleted(object arg)
        {
            if ((this.DPIRuleSaveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results is passed through whole, and the typed args are constructed from that
                // array together with the completion flags.
                this.DPIRuleSaveCompleted(this, new DPIRuleSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Single DPI rule lookup by numeric id.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DPIRuleRetrieveReturn")]
        public DPIRuleTransport DPIRuleRetrieve(int id, string sID)
        {
            // As with the firewall lookup, id is sent without validation.
            object[] results = this.Invoke("DPIRuleRetrieve", new object[] {
                        id,
                        sID});
            // A null reply value passes through the cast as null.
            return ((DPIRuleTransport)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginDPIRuleRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState)
        {
            // Non-blocking DPI lookup by id.
            return this.BeginInvoke("DPIRuleRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public DPIRuleTransport EndDPIRuleRetrieve(System.IAsyncResult asyncResult)
        {
            // Completes the lookup and rethrows any fault from it.
            object[] results = this.EndInvoke(asyncResult);
            return ((DPIRuleTransport)(results[0]));
        }

        /// <remarks/>
        public void DPIRuleRetrieveAsync(int id, string sID)
        {
            // Passes null as userState.
            this.DPIRuleRetrieveAsync(id, sID, null);
        }

        /// <remarks/>
        public void DPIRuleRetrieveAsync(int id, string sID, object userState)
        {
            // Creates the callback on the first async DPI lookup only.
            if ((this.DPIRuleRetrieveOperationCompleted == null))
            {
                this.DPIRuleRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDPIRuleRetrieveOperationCompleted);
            }
            // The completion is posted back to the synchronization context that was current when
            // this call was made.
            this.InvokeAsync("DPIRuleRetrieve", new object[] {
                        id,
                        sID}, this.DPIRuleRetrieveOperationCompleted, userState);
        }

        /// <summary>
        /// Raises DPIRuleRetrieveCompleted with the rule or the error.
        /// </summary>
        private void OnDPIRuleRetrieveOperationCompleted(object arg)
        {
            if ((this.DPIRuleRetrieveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DPIRuleRetrieveCompleted(this, new DPIRuleRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// DPI rule lookup by name, bound like the other name lookups.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DPIRuleRetrieveByNameReturn")]
        public DPIRuleTransport DPIRuleRetrieveByName(string name, string sID)
        {
            // The name is sent exactly as given, with no trimming or other normalization on the
            // client.
            object[] results = this.Invoke("DPIRuleRetrieveByName", new object[] {
                        name,
                        sID});
            return ((DPIRuleTransport)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginDPIRuleRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState)
        {
            // Begin form of the DPI name lookup.
            return this.BeginInvoke("DPIRuleRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public DPIRuleTransport EndDPIRuleRetrieveByName(System.IAsyncResult asyncResult)
        {
            // Reads index 0 once the reply is in.
            object[] results = this.EndInvoke(asyncResult);
            return ((DPIRuleTransport)(results[0]));
        }

        /// <remarks/>
        public void DPIRuleRetrieveByNameAsync(string name, string sID)
        {
            // Passes null as userState.
            this.DPIRuleRetrieveByNameAsync(name, sID, null);
        }

        /// <remarks/>
        public void DPIRuleRetrieveByNameAsync(string name, string sID, object userState)
        {
            // This callback field belongs to the DPI name lookup only.
            if ((this.DPIRuleRetrieveByNameOperationCompleted == null))
            {
                this.DPIRuleRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDPIRuleRetrieveByNameOperationCompleted);
            }
            // userState, when given, is what distinguishes overlapping name lookups in the
            // completion handler.
            this.InvokeAsync("DPIRuleRetrieveByName", new object[] {
                        name,
                        sID}, this.DPIRuleRetrieveByNameOperationCompleted, userState);
        }

        /// <summary>
        /// Raises the typed completion event for the DPI name lookup.
        /// </summary>
        private void OnDPIRuleRetrieveByNameOperationCompleted(object arg)
        {
            if ((this.DPIRuleRetrieveByNameCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DPIRuleRetrieveByNameCompleted(this, new DPIRuleRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Fetches every DPI rule in one request that carries only sID.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DPIRuleRetrieveAllReturn")]
        public DPIRuleTransport[] DPIRuleRetrieveAll(string sID)
        {
            // The whole collection is deserialized at once before this call returns.
            object[] results = this.Invoke("DPIRuleRetrieveAll", new object[] {
                        sID});
            // A null results[0] becomes a null array, so guard before enumerating.
            return ((DPIRuleTransport[])(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginDPIRuleRetrieveAll(string sID, System.AsyncCallback callback, object asyncState)
        {
            // The asynchronous form keeps the calling thread free during a large transfer.
            return this.BeginInvoke("DPIRuleRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public DPIRuleTransport[] EndDPIRuleRetrieveAll(System.IAsyncResult asyncResult)
        {
            // Finishes the bulk read and returns the array, or throws on failure.
            object[] results = this.EndInvoke(asyncResult);
            return ((DPIRuleTransport[])(results[0]));
        }

        /// <remarks/>
        public void DPIRuleRetrieveAllAsync(string sID)
        {
            // Passes null as userState.
            this.DPIRuleRetrieveAllAsync(sID, null);
        }

        /// <remarks/>
        public void DPIRuleRetrieveAllAsync(string sID, object userState)
        {
            // Created once and reused for every later DPI bulk read.
            if ((this.DPIRuleRetrieveAllOperationCompleted == null))
            {
                this.DPIRuleRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDPIRuleRetrieveAllOperationCompleted);
            }
            // Routes the result to DPIRuleRetrieveAllCompleted on the captured context.
            this.InvokeAsync("DPIRuleRetrieveAll", new object[] {
                        sID}, this.DPIRuleRetrieveAllOperationCompleted, userState);
        }

        /// <summary>
        /// Wraps the DPI rule array and the completion flags in the typed args.
        /// </summary>
        private void OnDPIRuleRetrieveAllOperationCompleted(object arg)
        {
            if ((this.DPIRuleRetrieveAllCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DPIRuleRetrieveAllCompleted(this, new DPIRuleRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Schedule deletion follows the same void pattern as the other deletes, with each id
        /// written as its own ids element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace = "urn:Manager", ResponseNamespace = "urn:Manager", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void scheduleDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID)
        {
            // Returns nothing. A failed delete is reported only by the exception Invoke throws.
            this.Invoke("scheduleDelete", new object[] {
                        ids,
                        sID});
        }

        /// <remarks/>
        public System.IAsyncResult BeginscheduleDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState)
        {
            // Begin form of the schedule delete. It must be finished with EndscheduleDelete.
            return this.BeginInvoke("scheduleDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }

        /// <remarks/>
        public void EndscheduleDelete(System.IAsyncResult asyncResult)
        {
            // Rethrows any error from the asynchronous schedule delete. There is no value to
            // return.
            this.EndInvoke(asyncResult);
        }

        /// <remarks/>
        public void scheduleDeleteAsync(int[] ids, string sID)
        {
            // Passes null as userState.
            this.scheduleDeleteAsync(ids, sID, null);
        }

        /// <remarks/>
        public void scheduleDeleteAsync(int[] ids, string sID, object userState)
        {
            // The schedule delete callback is created on first use and then kept in the field.
            if ((this.scheduleDeleteOperationCompleted == null))
            {
                this.scheduleDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscheduleDeleteOperationCompleted);
            }
            // The delete is queued with ids and sID, and its completion is posted through the
            // cached callback to the captured context.
            this.InvokeAsync("scheduleDelete", new object[] {
                        ids,
                        sID}, this.scheduleDeleteOperationCompleted, userState);
        }
    }
}
