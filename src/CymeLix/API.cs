namespace ZenteNix.CymeLix
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Static entry point for the backend; every call builds a fresh request object, so concurrent
    /// calls do not share state.
    /// </summary>
    public static class API
    {
        private static Settings _settings;
        private static string _installId;
        
        /// <summary>
        /// Initialize with the required values.
        /// </summary>
        public static void Initialize(Settings settings, string installId)
        {
            // Must run before any other call; until then requests carry a null Settings and fail
            // when they first read it.
            _settings = settings;
            _installId = installId;
        }
        
        /// <param name="onComplete">A handler invoked when the request has completed.</param>
        public static void GetGrants(Action<GetGrantsRequest.Result> onComplete)
        {
            // The result is delivered through onComplete, possibly several frames later; this
            // method returns before any network work finishes.
            new GetGrantsRequest(_settings, onComplete, _installId).Run();
        }
        
        /// <param name="onComplete">A handler invoked when the request has completed.</param>
        /// <param name="grantIds">A list of grants to redeem.</param>
        public static void RedeemGrants(Action<RedeemGrantsRequest.Result> onComplete, IEnumerable<string> grantIds)
        {
            // The grant ids are copied into a list only when the request runs, so the sequence is
            // read once at call time.
            new RedeemGrantsRequest(_settings, onComplete, _installId, grantIds).Run();
        }
        
        /// <summary>
        /// Gets the remote configuration.
        /// The resulting configuration is dependent on the arguments provided in <paramref name="sessionParams"/> and the rules defined in the dashboard
        /// </summary>
        /// <param name="onComplete">A handler invoked when the request has completed.</param>
        /// <param name="sessionParams">Session parameters that can be utilized to mold the result of the request according to the rules set on
        /// the server dashboard.</param>
        public static void GetConfig(Action<GetConfigRequest.Result> onComplete, Dictionary<string, object> sessionParams)
        {
            // Session values are merged into the same body as InstallId and Debug, so a session
            // key with either name overwrites it.
            new GetConfigRequest(_settings, onComplete, _installId, sessionParams).Run();
        }

        /// <summary>
        /// Gets the user's saved data associated with a specific authentication method.
        /// </summary>
        /// <param name="onComplete">A handler invoked when the request has completed.</param>
        /// <param name="authentication">The authentication method of the user</param>
        public static void GetUserData(Action<GetUserDataRequest.Result> onComplete, Authentication authentication)
        {
            // User data requests are keyed by the authentication fields, not by the install id.
            new GetUserDataRequest(_settings, onComplete, authentication).Run();
        }
        
        /// <summary>
        /// Saves the specified user data, associated with a specific authentication method.
        /// </summary>
        /// <param name="onComplete">A handler invoked when the request has completed.</param>
        /// <param name="authentication">The authentication method of the user</param>
        /// <param name="writeToken">A write token relevant to the user and device</param>
        /// <param name="userData">The data to save on the server</param>
        public static void SetUserData(Action<SetUserDataRequest.Result> onComplete, Authentication authentication, string writeToken, object userData)
        {
            // The write token should come from an earlier GetUserData or SetUserData result; a
            // stale token yields InvalidWriteToken.
            new SetUserDataRequest(_settings, onComplete, authentication, writeToken, userData).Run();
        }
    }
}
