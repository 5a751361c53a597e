/*
 * Builds the lobby's machine entries and switches to a machine scene when one is chosen. On Start
 * it hides the header's lobby button, then asks the machine provider to create one entry per
 * listed machine inside the container. Each entry's launch calls LoadMachineByName with its own
 * id. The list comes from runtime configuration JSON when all of it parses, and otherwise from the
 * serialized default. Children already in the container are moved behind the new entries.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteNix.UnityUtilities;

namespace ZenteNix.Neon
{
	public class LobbyController : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private SceneChanger _sceneChanger = null;

		[SerializeField]
		private GameObject _machinesContainer = null;

		[SerializeField]
		private MachineProperties[] _defaultMachineOrder = null;

		[SerializeField]
		private string _machineOrderConfigKey = null;

		[SerializeField]
		private LobbyMachineProvider _machineProvider;

		#endregion
		#region Fields

		private HeaderController _headerController = null;

		#endregion
		#region Public API
		
		/// <summary>
		/// Sends the start event, turns the header's lobby button back on, then changes to the
		/// scene whose name is the machine id.
		/// </summary>
		public void LoadMachineByName(string machineName)
		{
		    EventTracker.Instance.SendEvent("MachineStart", new Dictionary<string, object>{
				{ "MachineName",  machineName },
			});
			
			if(_headerController != null)
				_headerController.LobbyButtonVisible = true;
			
			_sceneChanger.ChangeScene(machineName);
		}
		
		#endregion
		#region Implementation
		
		void Start()
		{
			// The header is optional. With no tagged object, or no HeaderController on it, the
			// button is left alone.
			var header = GameObject.FindWithTag("Header");
			if (header != null)
			{
				_headerController = header.GetComponent<HeaderController>();
				if (_headerController != null)
					_headerController.LobbyButtonVisible = false;
			}

			CreateMachines();
		}

		[System.Serializable]
		class MachineProperties
		{
			#region Serialized Fields

			[SerializeField]
			private string _machineId = null;

			[SerializeField]
			private int _requiredLevel;

			#endregion
			#region Public API

			public string MachineId
			{
				get { return _machineId; }
			}

			public int RequiredLevel
			{
				get { return _requiredLevel; }
			}

			/// <summary>
			/// Expects a dictionary with a string under "machine-id" and a whole number stored as
			/// long under "required-level". A missing key or a wrong type is rethrown as
			/// ArgumentException.
			/// </summary>
			public static MachineProperties FromJson(object json)
			{
				try
				{
					var dict = (Dictionary<string, object>) json;
					return new MachineProperties
					{
						_machineId = (string) dict["machine-id"],
						_requiredLevel = (int) (long) dict["required-level"],
					};
				}
				catch (InvalidCastException e)
				{
					throw new ArgumentException("Invalid MachineProperties JSON", e);
				}
				catch (KeyNotFoundException e)
				{
					throw new ArgumentException("Invalid MachineProperties JSON", e);
				}
			}

			#endregion
		}

		private void CreateMachines()
		{
			// The existing children are captured before any machine is added, so only these are
			// moved to the end afterwards.
			var originChildren = _machinesContainer.transform
				.Cast<Transform>().ToList();

			IEnumerable<MachineProperties> machineOrder = _defaultMachineOrder;
			var configOrder = RuntimeConfiguration.Instance.GetJson(
				_machineOrderConfigKey, null);

			if (configOrder != null)
			{
				try
				{
					// Read in full here, so a bad entry keeps the default order.
					machineOrder = ((IList<object>) configOrder)
						.Select(MachineProperties.FromJson).ToList();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			// Each machine is created inside its own try, so an unknown id or a failed
			// instantiation is logged and the remaining machines still appear.
			foreach (var machine in machineOrder)
			{
				try
				{
					var machineId = machine.MachineId; // Copy to local variable to avoid closure issues
					_machineProvider.InstantiateMachine(machineId, _machinesContainer,
						machine.RequiredLevel, () => LoadMachineByName(machineId));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			// Moving each original child to last place in turn keeps their relative order and puts
			// them after every created machine.
			foreach (var child in originChildren)
			{
				child.SetAsLastSibling();
			}
		}
		
		#endregion
	}
}
