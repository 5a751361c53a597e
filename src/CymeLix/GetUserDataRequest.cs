/*
 * Sends the authentication fields as a GetUserData request and unpacks the reply into the stored
 * write token and the deserialized user data. Result parses the server payload in its constructor,
 * so parsing happens on the response path just before OnComplete runs.
 */
namespace ZenteNix.CymeLix
{
    using System;
    using System.Collections.Generic;
    using MiniJSON;

    public class GetUserDataRequest : Request
    {
        public GetUserDataRequest(Settings settings, Action<Result> onComplete, Authentication authentication)
            : base(settings)
        {
            this.OnComplete = onComplete;
            this.Authentication = authentication;
        }
        
        public override string MethodName { get { return "GetUserData"; } }
        
        public Action<Result> OnComplete { get; private set; }
        public Authentication Authentication { get; private set; }

        public void Run()
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            // Authentication must be non-null; its Fields supply AuthProvider plus any
            // provider-specific keys, and a later duplicate key overwrites an earlier one.
            foreach(KeyValuePair<string, object> pair in this.Authentication.Fields)
            {
                json[pair.Key] = pair.Value;
            }
            
            this.Run(json);
        }
        
        protected override void OnResponse(ServerResult result)
        {
            base.OnResponse(result);
            
            if(this.OnComplete != null)
                this.OnComplete(new Result(result));
        }
        
        public class Result : BaseResult
        {
            public Result(ServerResult serverResult) : base()
            {
                IDictionary<string, object> values = serverResult.Data as IDictionary<string, object>;
                if(values != null)
                {
                    try
                    {
                        this.WriteToken = (string)values["WriteToken"];
                        // An empty or null Data string yields null Data instead of a parse; a
                        // missing WriteToken or Data key throws KeyNotFoundException, which is
                        // recorded as Error.
                        this.Data = string.IsNullOrEmpty((string)values["Data"]) ? null : Json.Deserialize((string)values["Data"]);
                    }
                    catch(Exception e)
                    {
                        this.Error = e.ToString();
                    }
                }
                
                // Runs after parsing, so a server failure replaces any parse error with the
                // server's message, while values already parsed from the error reply are kept.
                if(!serverResult.Success)
                    this.Error = serverResult.Error;
            }
            
            public string WriteToken { get; private set; }
            public object Data { get; private set; }
            
            public override string ToString()
            {
                return String.Format("{0}\nWrite Token: {1}\nData: {2}", base.ToString(), this.WriteToken, Json.Serialize(this.Data));
            }
        }
    }
}
