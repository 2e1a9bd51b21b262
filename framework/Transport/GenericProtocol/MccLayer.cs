using System;
using MelbeMex.Transport.CE.Core.Security;

namespace MelbeMex.Transport.GenericProtocol
{
	/// <summary>
	/// A packet the "Mcc" service queues to the MCC: the bytes of one part of a message, its part
	/// number and part count, and, for an unsplit generic-protocol message, the device layer read
	/// from those bytes (null for a part of a split message or for other protocols' bytes).
	/// </summary>
	public class MccLayer : IMccPacket
	{
		private byte[] _payload;
		private int _packetNumber = 1;
		private int _packetTotal = 1;
		private DeviceLayer _deviceLayer;
		private bool _deviceLayerRead;

		public MccLayer()
		{
		}

		public MccLayer(byte[] payload, int packetNumber, int packetTotal)
		{
			_payload = payload;
			_packetNumber = packetNumber;
			_packetTotal = packetTotal;
		}

		public byte[] Payload
		{
			get { return _payload; }
			set
			{
				_payload = value;
				_deviceLayer = null;
				_deviceLayerRead = false;
			}
		}

		public int PacketNumber { get { return _packetNumber; } set { _packetNumber = value; } }
		public int PacketTotal { get { return _packetTotal; } set { _packetTotal = value; } }

		public DeviceLayer DeviceLayer
		{
			get
			{
				if (!_deviceLayerRead)
				{
					_deviceLayerRead = true;
					_deviceLayer = ReadDeviceLayer();
				}
				return _deviceLayer;
			}
		}

		/// <summary>
		/// The bytes are a device layer only if they decode and encode back to the same length.
		/// </summary>
		private DeviceLayer ReadDeviceLayer()
		{
			if (_payload == null || _packetTotal > 1)
			{
				return null;
			}
			try
			{
				DeviceLayer layer = new DeviceLayer();
				layer.Decode(_payload);
				return layer.GetBytes().Length == _payload.Length ? layer : null;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
