using System;
using System.Collections.Generic;
using ZenteNix.JsonUtil;
using UnityEngine;

namespace ZenteNix.Neon {
    /// <summary>
    /// A level reward: Type names what is given (as grant types do: "coins", "xp", "vip"), Amount
    /// how much. JSON: {"type": "coins", "amount": 500}.
    /// </summary>
    [Serializable]
    public class Reward {
        [SerializeField]
        string _type;
        [SerializeField]
        int _amount;

        public string Type { get { return _type; } }
        public int Amount { get { return _amount; } }

        public static Reward FromJson(object json) {
            var dict = (Dictionary<string, object>) json;
            return new Reward { _type = (string) dict["type"], _amount = Json.CastInt(dict["amount"]) };
        }
    }
}
