/*
 * BaseResult defines success purely as an empty or null Error. ServerResult adds the response code
 * and the decoded payload that Request passes to each request's OnResponse.
 */
namespace ZenteNix.CymeLix
{
    public class BaseResult
    {
        public BaseResult(string error = null)
        {
            this.Error = error;
        }
        
        public string Error { get; set; }
        public bool Success { get { return string.IsNullOrEmpty(this.Error); } }
        
        public override string ToString()
        {
            return "Success: " + this.Success + "\nError: " + (this.Error == null ? "null" : this.Error);
        }
    }
    
    public class ServerResult : BaseResult
    {
        public ServerResult(string error = null) : base(error)
        {
            // Defaults to 200 even when constructed with an error, so early failures report 200
            // alongside their Error.
            this.ResponseCode = 200;
        }
        
        public int ResponseCode { get; set; }
        public object Data { get; set; }
        
        public override string ToString()
        {
            return string.Format("{0}\nResponse Code: {1}\nData: {2}", base.ToString(), this.ResponseCode, this.Data == null ? "null" : MiniJSON.Json.Serialize(this.Data));
        }
    }
}
