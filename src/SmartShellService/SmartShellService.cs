/*
 * Client proxy that calls the RetrieveAssembliesInfo SOAP operation of a web service, either
 * blocking or as a Begin/End asynchronous pair. Both forms send only the version string and unpack
 * the same reply: the updater array plus two strings returned as out parameters. The Url set in
 * the constructor is a default that callers can replace before the first call.
 */
namespace SmartShell.SmartShellService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SmartShellServiceSoap", Namespace="http://tempuri.org/")]
    public class SmartShellService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public SmartShellService() {
            this.Url = "http://localhost/PeerOrganizer/SmartShellService.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RetrieveAssembliesInfo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SmartShellSupport.SmartFileUpdater[] RetrieveAssembliesInfo(string smartShellVersion, out string setupFileDownloadLocation, out string startAssemblyName) {
            // The reply array holds the return value at index 0 and the out values after it in
            // declaration order, so the casts below depend on that layout.
            object[] results = this.Invoke("RetrieveAssembliesInfo", new object[] {
                        smartShellVersion});
            setupFileDownloadLocation = ((string)(results[1]));
            startAssemblyName = ((string)(results[2]));
            return ((SmartShellSupport.SmartFileUpdater[])(results[0]));
        }
        
        public System.IAsyncResult BeginRetrieveAssembliesInfo(string smartShellVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RetrieveAssembliesInfo", new object[] {
                        smartShellVersion}, callback, asyncState);
        }
        
        public SmartShellSupport.SmartFileUpdater[] EndRetrieveAssembliesInfo(System.IAsyncResult asyncResult, out string setupFileDownloadLocation, out string startAssemblyName) {
            // asyncResult must be the one returned by BeginRetrieveAssembliesInfo. The results are
            // unpacked in the same order as in the blocking call.
            object[] results = this.EndInvoke(asyncResult);
            setupFileDownloadLocation = ((string)(results[1]));
            startAssemblyName = ((string)(results[2]));
            return ((SmartShellSupport.SmartFileUpdater[])(results[0]));
        }
    }
}
