/*
 * Initializes the CymeLix API with the inspector settings and the current player's user id, then
 * signals startup completion synchronously.
 */
namespace ZenteNix.Neon
{
    using ZenteNix.CymeLix;
    using UnityEngine;

    public class CymeLixStartup : MonoBehaviour, IStartupInitializable
    {
        [SerializeField] private ZenteNix.CymeLix.Settings _currentSettings;

        public event System.EventHandler InitializeComplete = delegate { };

        /// <summary>
        /// Replacing the settings only matters before Initialize, which reads the field at call
        /// time.
        /// </summary>
        public ZenteNix.CymeLix.Settings CurrentSettings 
        {
            get
            {
                return _currentSettings;
            }

            set
            {
                _currentSettings = value;
            }
        }

        public void Initialize() 
        {
            var player = Player.Instance;
            string playerId = player.Identity.UserId;

            API.Initialize(_currentSettings, playerId);
            InitializeComplete(this, System.EventArgs.Empty);
        }
    }
}
