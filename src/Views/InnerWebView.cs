/*
 * Hosts a page that loads the gateway URL given to the constructor. When the page reports it has
 * loaded, the URL is passed to innerWebView_Initialize, and InnerWebView_Close closes the view.
 */
using System;
using DSWebAppFramework.Common;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.Network;
using TinyIoC;

namespace GroundSchool.Views
{
    public class InnerWebView : DSView
    {
        private readonly string gatewayUrl;

        private readonly IAccountService accountService;
        private readonly ISyncCloudService syncCloudService;

        public Action ViewUpdater { get; set; }

        public InnerWebView(IDSWindowController wc, string gatewayUrl) : base(wc)
        {
            this.gatewayUrl = gatewayUrl;
            accountService = TinyIoCContainer.Current.Resolve<IAccountService>();
            syncCloudService = TinyIoCContainer.Current.Resolve<ISyncCloudService>();
        }

        #region Data Binding Methods

        /// <summary>
        /// Sends the URL exactly as stored; nothing here checks or changes it.
        /// </summary>
        public void InnerWebView_Loaded()
        {
            DSCallConfig.SetMethod("innerWebView_Initialize")
                .AddParam("url", gatewayUrl)
                .Run(this);
        }

        public void InnerWebView_Close()
        {
            base.Close();
        }

        #endregion Data Binding Methods
    }
}
