using System;

namespace ZenteNix.Neon {
    /// <summary>
    /// A cloud save: onComplete gets (success, data).
    /// </summary>
    public interface ICloudStorageProvider {
        void GetData(Action<bool, object> onComplete);
        void SetData(object data, Action<bool, object> onComplete);
    }
}
