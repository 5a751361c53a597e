/*
 * Sends the authentication fields, the client's write token and the serialized user data as
 * SetUserData, then reads back the resulting write token and data. A 409 response code is surfaced
 * as InvalidWriteToken. In that case the reply payload is still parsed, so the caller receives the
 * token and data from the server's reply.
 */
namespace ZenteNix.CymeLix
{
    using System;
    using System.Collections.Generic;
    using MiniJSON;

    public class SetUserDataRequest : Request
    {
        public SetUserDataRequest(Settings settings, Action<Result> onComplete, Authentication authentication, string writeToken, object userData)
            : base(settings)
        {
            this.OnComplete = onComplete;
            this.Authentication = authentication;
            this.WriteToken = writeToken;
            this.UserData = userData;
        }
        
        public override string MethodName { get { return "SetUserData"; } }
        public Action<Result> OnComplete { get; private set; }
        public Authentication Authentication { get; private set; }
        public string WriteToken { get; private set; }
        public object UserData { get; private set; }

        public void Run()
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            foreach(KeyValuePair<string, object> pair in this.Authentication.Fields)
            {
                json[pair.Key] = pair.Value;
            }
            json["WriteToken"] = this.WriteToken;
            // UserData is serialized to a JSON string nested inside the request JSON, so the
            // server receives a string field, not an object.
            json["UserData"] = Json.Serialize(this.UserData);
            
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
                // 409 comes from the Status field parsed in Request.WaitForResponse; Error is
                // copied right after, so InvalidWriteToken and a failure Error can both be set.
                this.InvalidWriteToken = serverResult.ResponseCode == 409;
                this.Error = serverResult.Error;
                
                if(serverResult.Success || this.InvalidWriteToken)
                {
                    try
                    {
                        // A null or non-dictionary Data, or a missing key, throws here, and Error
                        // becomes the exception text in place of the server's message.
                        var data = (IDictionary<string, object>)serverResult.Data;
                        this.WriteToken = (string)data["WriteToken"];
                        this.Data = Json.Deserialize((string)data["Data"]);
                    }
                    catch(Exception e)
                    {
                        this.Error = e.ToString();
                    }
                }
            }
            
            public string WriteToken { get; private set; }
            public object Data { get; private set; }
            public bool InvalidWriteToken { get; private set; }
            
            public override string ToString()
            {
                // The token and data are shown only for a successful result without a 409.
                if(!this.Success || this.InvalidWriteToken)
                    return String.Format("{0}\nInvalid Write Token: {1}", base.ToString(), this.InvalidWriteToken);
                else
                    return String.Format("{0}\nWrite Token: {1}\nData: {2}", base.ToString(), this.WriteToken, Json.Serialize(this.Data));
            }
        }
    }
}
