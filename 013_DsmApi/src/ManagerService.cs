/*
 * A SOAP client proxy for a web service in the urn:Manager namespace, built on
 * SoapHttpClientProtocol. Each remote operation here is offered in four styles: a blocking call
 * through Invoke, a Begin/End pair through BeginInvoke and EndInvoke, and an event-based Async
 * overload through InvokeAsync. The Async overload lazily creates a SendOrPostCallback that routes
 * the finished call to a private handler, which then raises the matching Completed event. Every
 * operation takes sID as its last argument, and all four styles of one operation share the same
 * operation name string and argument order.
 */
#pragma warning disable 1591

namespace DsmApi {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public event softwareRetrieveForHostCompletedEventHandler softwareRetrieveForHostCompleted;
        
        /// <remarks/>
        public event hostRetrieveByHostGroupCompletedEventHandler hostRetrieveByHostGroupCompleted;
        
        /// <remarks/>
        public event hostMoveToHostGroupCompletedEventHandler hostMoveToHostGroupCompleted;
        
        /// <remarks/>
        public event integrityRuleDeleteCompletedEventHandler integrityRuleDeleteCompleted;
        
        /// <remarks/>
        public event integrityRuleSaveCompletedEventHandler integrityRuleSaveCompleted;
        
        /// <remarks/>
        public event integrityRuleRetrieveCompletedEventHandler integrityRuleRetrieveCompleted;
        
        /// <remarks/>
        public event integrityRuleRetrieveByNameCompletedEventHandler integrityRuleRetrieveByNameCompleted;
        
        /// <remarks/>
        public event integrityRuleRetrieveAllCompletedEventHandler integrityRuleRetrieveAllCompleted;
        
        /// <remarks/>
        public event integrityEventRetrieveCompletedEventHandler integrityEventRetrieveCompleted;
        
        /// <remarks/>
        public event hostIntegrityScanCompletedEventHandler hostIntegrityScanCompleted;
        
        /// <remarks/>
        public event hostRebuildBaselineCompletedEventHandler hostRebuildBaselineCompleted;
        
        /// <remarks/>
        public event logInspectionRuleDeleteCompletedEventHandler logInspectionRuleDeleteCompleted;
        
        /// <remarks/>
        public event logInspectionRuleSaveCompletedEventHandler logInspectionRuleSaveCompleted;
        
        /// <remarks/>
        public event logInspectionRuleRetrieveCompletedEventHandler logInspectionRuleRetrieveCompleted;
        
        /// <remarks/>
        public event logInspectionRuleRetrieveByNameCompletedEventHandler logInspectionRuleRetrieveByNameCompleted;
        
        /// <remarks/>
        public event logInspectionRuleRetrieveAllCompletedEventHandler logInspectionRuleRetrieveAllCompleted;
        
        /// <remarks/>
        public event logInspectionDecoderDeleteCompletedEventHandler logInspectionDecoderDeleteCompleted;
        
        /// <remarks/>
        public event logInspectionDecoderSaveCompletedEventHandler logInspectionDecoderSaveCompleted;
        
        /// <remarks/>
        public event logInspectionDecoderRetrieveCompletedEventHandler logInspectionDecoderRetrieveCompleted;
        
        /// <remarks/>
        public event logInspectionDecoderRetrieveByNameCompletedEventHandler logInspectionDecoderRetrieveByNameCompleted;
        
        /// <remarks/>
        public event logInspectionDecoderRetrieveAllCompletedEventHandler logInspectionDecoderRetrieveAllCompleted;
        
        /// <remarks/>
        public event logInspectionEventRetrieveCompletedEventHandler logInspectionEventRetrieveCompleted;
        
        /// <remarks/>
        public event scanFileListDeleteCompletedEventHandler scanFileListDeleteCompleted;
        
        /// <remarks/>
        public event scanFileListSaveCompletedEventHandler scanFileListSaveCompleted;
        
        /// <remarks/>
        public event scanFileListRetrieveCompletedEventHandler scanFileListRetrieveCompleted;
        
        /// <remarks/>
        public event scanFileListRetrieveByNameCompletedEventHandler scanFileListRetrieveByNameCompleted;
        
        /// <remarks/>
        public event scanFileListRetrieveAllCompletedEventHandler scanFileListRetrieveAllCompleted;
        
        /// <remarks/>
        public event scanFileExtListDeleteCompletedEventHandler scanFileExtListDeleteCompleted;
        
        /// <remarks/>
        public event scanFileExtListSaveCompletedEventHandler scanFileExtListSaveCompleted;
        
        /// <remarks/>
        public event scanFileExtListRetrieveCompletedEventHandler scanFileExtListRetrieveCompleted;
        
        /// <remarks/>
        public event scanFileExtListRetrieveByNameCompletedEventHandler scanFileExtListRetrieveByNameCompleted;
        
        /// <remarks/>
        public event scanFileExtListRetrieveAllCompletedEventHandler scanFileExtListRetrieveAllCompleted;
        
        /// <remarks/>
        public event scanDirectoryListDeleteCompletedEventHandler scanDirectoryListDeleteCompleted;
        
        /// <remarks/>
        public event scanDirectoryListSaveCompletedEventHandler scanDirectoryListSaveCompleted;
        
        /// <remarks/>
        public event scanDirectoryListRetrieveCompletedEventHandler scanDirectoryListRetrieveCompleted;
        
        /// <remarks/>
        public event scanDirectoryListRetrieveByNameCompletedEventHandler scanDirectoryListRetrieveByNameCompleted;
        
        /// <remarks/>
        public event scanDirectoryListRetrieveAllCompletedEventHandler scanDirectoryListRetrieveAllCompleted;
        
        /// <remarks/>
        public event antiMalwareDeleteCompletedEventHandler antiMalwareDeleteCompleted;
        
        /// <remarks/>
        public event antiMalwareSaveCompletedEventHandler antiMalwareSaveCompleted;
        
        /// <remarks/>
        public event antiMalwareRetrieveCompletedEventHandler antiMalwareRetrieveCompleted;
        
        /// <remarks/>
        public event antiMalwareRetrieveByNameCompletedEventHandler antiMalwareRetrieveByNameCompleted;
        
        /// <remarks/>
        public event antiMalwareRetrieveAllCompletedEventHandler antiMalwareRetrieveAllCompleted;
        
        /// <remarks/>
        public event antiMalwareEventRetrieveCompletedEventHandler antiMalwareEventRetrieveCompleted;
        
        /// <remarks/>
        public event securityProfileAntiMalwareSaveCompletedEventHandler securityProfileAntiMalwareSaveCompleted;
        
        /// <remarks/>
        public event securityProfileAntiMalwareRetrieveCompletedEventHandler securityProfileAntiMalwareRetrieveCompleted;
        
        /// <remarks/>
        public event securityProfileAntiMalwareRetrieveAllCompletedEventHandler securityProfileAntiMalwareRetrieveAllCompleted;
        
        /// <remarks/>
        public event updateComponentFromAUCompletedEventHandler updateComponentFromAUCompleted;
        
        /// <remarks/>
        public event hostAntiMalwareScanCompletedEventHandler hostAntiMalwareScanCompleted;
        
        /// <remarks/>
        public event hostUpdateComponentCompletedEventHandler hostUpdateComponentCompleted;
        
        /// <remarks/>
        public event hostRollbackComponentCompletedEventHandler hostRollbackComponentCompleted;
        
        /// <remarks/>
        public event authenticateCompletedEventHandler authenticateCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("softwareVersionStringsCompareReturn")]
        public EnumCompareResults softwareVersionStringsCompare(string version1, string version2, string sID) {
            // Invoke finds the operation's SOAP metadata by this name string, so the string must
            // match the method name exactly. The array must list the arguments in the same order
            // as the method's parameters. With Wrapped and Literal, the arguments travel as child
            // elements of one request element in urn:Manager, and a SOAP fault from the server
            // surfaces here as an exception.
            object[] results = this.Invoke("softwareVersionStringsCompare", new object[] {
                        version1,
                        version2,
                        sID});
            // The array holds the deserialized return value first; here that is the element named
            // softwareVersionStringsCompareReturn, read back into the enum.
            return ((EnumCompareResults)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsoftwareVersionStringsCompare(string version1, string version2, string sID, System.AsyncCallback callback, object asyncState) {
            // The call is sent without blocking the caller. The returned IAsyncResult must later
            // be handed to EndsoftwareVersionStringsCompare to get the result; callback and
            // asyncState are passed through untouched.
            return this.BeginInvoke("softwareVersionStringsCompare", new object[] {
                        version1,
                        version2,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public EnumCompareResults EndsoftwareVersionStringsCompare(System.IAsyncResult asyncResult) {
            // EndInvoke blocks until the call started by the Begin method finishes, and it
            // rethrows any failure from that call at this point rather than in the callback.
            object[] results = this.EndInvoke(asyncResult);
            // This reads the same first element as the blocking call, so the Begin/End path and
            // the Invoke path return identical values.
            return ((EnumCompareResults)(results[0]));
        }
        
        /// <remarks/>
        public void softwareVersionStringsCompareAsync(string version1, string version2, string sID) {
            // A null userState means this call carries no state for telling it apart from other
            // pending calls in the Completed event.
            this.softwareVersionStringsCompareAsync(version1, version2, sID, null);
        }
        
        /// <remarks/>
        public void softwareVersionStringsCompareAsync(string version1, string version2, string sID, object userState) {
            // The delegate is built once, on first use, and reused for every later Async call of
            // this operation instead of being allocated per call.
            if ((this.softwareVersionStringsCompareOperationCompleted == null)) {
                this.softwareVersionStringsCompareOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsoftwareVersionStringsCompareOperationCompleted);
            }
            // InvokeAsync returns at once and later passes an InvokeCompletedEventArgs to the
            // stored callback, posted through the synchronization context captured at this call. A
            // non-null userState should be unique among pending calls, because it is the key that
            // identifies and cancels a call.
            this.InvokeAsync("softwareVersionStringsCompare", new object[] {
                        version1,
                        version2,
                        sID}, this.softwareVersionStringsCompareOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is reached only through the callback stored above. It turns the generic completion
        /// arguments into the operation-specific event.
        /// </summary>
        private void OnsoftwareVersionStringsCompareOperationCompleted(object arg) {
            // When nothing is subscribed, the outcome is dropped, including any error, because
            // Error is reported only through the event arguments and is not thrown.
            if ((this.softwareVersionStringsCompareCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results is passed through alongside Error, Cancelled and UserState, so a handler
                // can check for an error or cancellation before relying on a returned value.
                this.softwareVersionStringsCompareCompleted(this, new softwareVersionStringsCompareCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostAgentActivate([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string sID) {
            // The operation returns nothing, so the results array is ignored. Because hostIDs is
            // marked as an XmlElement, the array is written as repeated hostIDs elements with no
            // enclosing array element.
            this.Invoke("hostAgentActivate", new object[] {
                        hostIDs,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostAgentActivate(int[] hostIDs, string sID, System.AsyncCallback callback, object asyncState) {
            // This follows the same shape as the blocking call. The IAsyncResult must be ended
            // with EndhostAgentActivate; skipping that step loses any error the call raised.
            return this.BeginInvoke("hostAgentActivate", new object[] {
                        hostIDs,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostAgentActivate(System.IAsyncResult asyncResult) {
            // Nothing is returned, but the call is still needed: it waits for completion and
            // rethrows a server fault or transport failure.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostAgentActivateAsync(int[] hostIDs, string sID) {
            // This forwards to the overload below with no userState.
            this.hostAgentActivateAsync(hostIDs, sID, null);
        }
        
        /// <remarks/>
        public void hostAgentActivateAsync(int[] hostIDs, string sID, object userState) {
            // The same lazily cached delegate pattern applies, with one cached callback for this
            // operation.
            if ((this.hostAgentActivateOperationCompleted == null)) {
                this.hostAgentActivateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostAgentActivateOperationCompleted);
            }
            // The completion arrives on the captured context and goes to
            // OnhostAgentActivateOperationCompleted.
            this.InvokeAsync("hostAgentActivate", new object[] {
                        hostIDs,
                        sID}, this.hostAgentActivateOperationCompleted, userState);
        }
        
        private void OnhostAgentActivateOperationCompleted(object arg) {
            // The event is raised only if a handler is attached.
            if ((this.hostAgentActivateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The operation has no return value, so plain AsyncCompletedEventArgs is used, and
                // invokeArgs.Results is left unused.
                this.hostAgentActivateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostAgentDeactivate([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string sID) {
            // This is the counterpart of hostAgentActivate, with the same argument layout:
            // repeated hostIDs elements followed by sID. The operation name string chooses the
            // remote operation.
            this.Invoke("hostAgentDeactivate", new object[] {
                        hostIDs,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostAgentDeactivate(int[] hostIDs, string sID, System.AsyncCallback callback, object asyncState) {
            // The Begin half takes the same arguments as the blocking call. The returned handle
            // must go to EndhostAgentDeactivate.
            return this.BeginInvoke("hostAgentDeactivate", new object[] {
                        hostIDs,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostAgentDeactivate(System.IAsyncResult asyncResult) {
            // This waits for the call and rethrows its failure; it has no value to return.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostAgentDeactivateAsync(int[] hostIDs, string sID) {
            // This delegates to the userState overload with null.
            this.hostAgentDeactivateAsync(hostIDs, sID, null);
        }
        
        /// <remarks/>
        public void hostAgentDeactivateAsync(int[] hostIDs, string sID, object userState) {
            // The callback is created on the first Async call and kept in its field for later
            // calls of this operation.
            if ((this.hostAgentDeactivateOperationCompleted == null)) {
                this.hostAgentDeactivateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostAgentDeactivateOperationCompleted);
            }
            // The call is sent in the background. Its outcome is delivered only to
            // OnhostAgentDeactivateOperationCompleted.
            this.InvokeAsync("hostAgentDeactivate", new object[] {
                        hostIDs,
                        sID}, this.hostAgentDeactivateOperationCompleted, userState);
        }
        
        private void OnhostAgentDeactivateOperationCompleted(object arg) {
            // Without a subscriber, the completion and any error are discarded.
            if ((this.hostAgentDeactivateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Only Error, Cancelled and UserState are carried over, because the operation
                // returns no data.
                this.hostAgentDeactivateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostLock([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string sID) {
            // This sends hostLock with the host ID array and sID. As with the other void
            // operations, only an exception signals failure on this path.
            this.Invoke("hostLock", new object[] {
                        hostIDs,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostLock(int[] hostIDs, string sID, System.AsyncCallback callback, object asyncState) {
            // The Begin half must be paired with EndhostLock using the returned IAsyncResult.
            return this.BeginInvoke("hostLock", new object[] {
                        hostIDs,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostLock(System.IAsyncResult asyncResult) {
            // Any fault from the hostLock call appears here as an exception.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostLockAsync(int[] hostIDs, string sID) {
            // This passes a null userState to the full overload.
            this.hostLockAsync(hostIDs, sID, null);
        }
        
        /// <remarks/>
        public void hostLockAsync(int[] hostIDs, string sID, object userState) {
            // The delegate is cached after the first call, so repeated hostLockAsync calls reuse
            // one callback instance.
            if ((this.hostLockOperationCompleted == null)) {
                this.hostLockOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostLockOperationCompleted);
            }
            // The userState given here comes back unchanged in the Completed event, which lets a
            // handler match results to requests when several calls are pending.
            this.InvokeAsync("hostLock", new object[] {
                        hostIDs,
                        sID}, this.hostLockOperationCompleted, userState);
        }
        
        private void OnhostLockOperationCompleted(object arg) {
            // This checks for subscribers before building the event arguments, so no work is done
            // when no one listens.
            if ((this.hostLockCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The event reports the sender, error, cancel flag and userState. The operation
                // returns no value, so there is nothing more to pass on.
                this.hostLockCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}

#pragma warning restore 1591
