/*
 * Converts gain bytes to GainInfoBLE and back. The base class treats Data as one program's record.
 * The P6 subclass instead reads the all-programs block from GNAllGainData and cuts out the active
 * program's record using GNCurrentActiveProgram. It cuts the record again whenever the active
 * program changes or is written. Its writes copy the record back into the cached block before
 * sending.
 */
using System;
using System.Threading.Tasks;
using Common;
using BLE.HI.BaseTypes;
using Common.Logging;
using BLE;

namespace BLE.HI.GN
{
	public class GNGainData : PlatformProperty
	{
		/// <summary>
		/// These flags tell callers which gain controls the format offers; the P6 subclass reverses
		/// all three.
		/// </summary>
		public virtual bool MiddleSupported => false;
		public virtual bool CutoffFrequencySelectorSupported => true;
		public virtual bool CrossoverFrequencySelectorsSupported => false;

		public virtual GainInfoBLE GetGainInfo()
		{
			return GainDataUtility.CreateGainInfoFromGainDataP4P5(Data);
		}

		public virtual Task SetGainInfo(GainInfoBLE value)
		{
			return Write(GainDataUtility.CreateGainDataFromGainInfo(value));
		}

		public override string ToString()
		{
			return GetGainInfo().ToString();
		}
	}

	public class GNGainDataP6 : GNGainData
	{
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNGainDataP6>();

		/// <summary>
		/// Guards the one-time event subscription; it is set before the first await so later reads
		/// skip it.
		/// </summary>
		private bool didAttachListener = false;
		public override async Task<byte[]> InternalRead()
		{
			try
			{
				var gainData = await platform.Get<GNAllGainData>();
				var activeProgramIndexSelectorProperty = await platform.Get<GNCurrentActiveProgram>();

				// Reading the active program first means the first slice uses a current index.
				if (!didAttachListener)
				{
					didAttachListener = true;
					await activeProgramIndexSelectorProperty.InternalRead();
					activeProgramIndexSelectorProperty.OnPropertyChanged += PropertyChanged;
					activeProgramIndexSelectorProperty.OnPropertyWritten += PropertyChanged;
				}

				var allGainData = await gainData.InternalRead();
				var index = activeProgramIndexSelectorProperty.GetCurrentActiveProgram();

				// The layout is chosen by total block length; a null block or any other length
				// leaves 12 zero bytes.
				byte[] newData = new byte[12];
				if (allGainData != null)
				{
					// Eleven 12-byte records; index 2 copies bytes 24–35.
					if (allGainData.Length == 132)
					{
						Array.Copy(allGainData, index * 12, newData, 0, 12);
					}
					else if (allGainData.Length == 117 || allGainData.Length == 52)
					{
						// 13-byte records (nine or four of them) come back as 14 bytes with the
						// program index first, e.g. index 1 copies bytes 13–25 into positions
						// 1–13.
						newData = new byte[14];
						newData[0] = index;
						Array.Copy(allGainData, index * 13, newData, 1, 13);
					}
					else if (allGainData.Length == 24)
					{
						// A 24-byte block is taken whole, not per program.
						newData = new byte[24];
						Array.Copy(allGainData, 0, newData, 0, 24);
					}
                    else if (allGainData.Length == 169)
                    {
						// Thirteen 13-byte records, returned without an index prefix.
						newData = new byte[13];
						Array.Copy(allGainData, index * 13, newData, 0, 13);
						        }
				}
				Data = newData;

				NotifyListeners(this);
			}
			catch (BLEDeviceException exc)
			{
				// Device errors are logged and swallowed; the caller gets whatever Data held,
				// possibly the previous slice.
				logger.Error(exc, "Ignoring that we could not read the gain data");
			}
			return Data;
		}

		public override bool MiddleSupported => true;
		public override bool CutoffFrequencySelectorSupported => false;
		public override bool CrossoverFrequencySelectorsSupported => true;
		public override async Task InternalWrite(byte[] data)
		{
			var allGainData = await platform.Get<GNAllGainData>();
			var activeProgramIndexSelectorProperty = await platform.Get<GNCurrentActiveProgram>();

			if (allGainData.Data != null)
			{
				// Offsets mirror InternalRead, e.g. index 2 in a 132-byte block is written at
				// offset 24.
				var index = activeProgramIndexSelectorProperty.GetCurrentActiveProgram();
				var bytes = allGainData.Data;
				if (bytes.Length == 132)
				{
					Array.Copy(data, 0, bytes, (index * 12), 12);
				}
				else if (bytes.Length == 117 || bytes.Length == 52)
				{
					if(data.Length != 14)
                    {
						data = new byte[14];
					}
					// The first byte of the 14-byte layout is the program index, so only bytes
					// 1–13 go into the block.
					Array.Copy(data, 1, bytes, (index * 13), 13);
				}
				else if (bytes.Length == 24)
				{
					Array.Copy(data, 0, bytes, 0, 24);
				}
                // Keeps the cached combined block in step with the value being written.
                allGainData.Data = bytes;
			}
            await base.InternalWrite(data);
        }


		/// <summary>
		/// Runs when the active program changes or is written and recomputes the slice; being async
		/// void, it is never awaited by the event source.
		/// </summary>
		private async void PropertyChanged(IHIProperty property)
		{
			try
			{
				var gainData = await platform.Get<GNAllGainData>();
				var activeProgramIndexSelectorProperty = await platform.Get<GNCurrentActiveProgram>();

				if (!didAttachListener)
				{
					didAttachListener = true;
					activeProgramIndexSelectorProperty.OnPropertyChanged += PropertyChanged;
				}

				var allGainData = await gainData.InternalRead();
				var index = activeProgramIndexSelectorProperty.GetCurrentActiveProgram();

				// Same slicing as InternalRead.
				byte[] newData = new byte[12];
				if (allGainData != null)
				{
					if (allGainData.Length == 132)
					{
						Array.Copy(allGainData, index * 12, newData, 0, 12);
					}
					else if (allGainData.Length == 117 || allGainData.Length == 52)
					{
						newData = new byte[14];
						newData[0] = index;
						Array.Copy(allGainData, index * 13, newData, 1, 13);
					}
					else if (allGainData.Length == 24)
					{
						newData = new byte[24];
						Array.Copy(allGainData, 0, newData, 0, 24);
					}
					else if (allGainData.Length == 169)
					{
						newData = new byte[13];
						Array.Copy(allGainData, index * 13, newData, 0, 13);
					}
				}
				Data = newData;

				NotifyListeners(this);
			}
			catch (BLEDeviceException)
			{
				// Device errors here end the refresh silently, without logging.
				return;
			}
		}

		public override GainInfoBLE GetGainInfo()
		{
			// The parser is chosen by slice length: 24 bytes uses the Wolverine parser, 14 drops
			// the index byte for the Dooku parser, and anything else goes to the P6 parser.
			if(Data?.Length == 24)
            {
				return GainDataUtility.CreateGainInfoFromGainDataWolverine(Data);
			}
			if(Data?.Length == 14)
			{
				byte[] dookuData = new byte[13];
				Array.Copy(Data, 1, dookuData, 0, 13);
				return GainDataUtility.CreateGainInfoFromGainDataDooku(dookuData);
			}
			return GainDataUtility.CreateGainInfoFromGainDataP6(Data);
		}

		public override async Task SetGainInfo(GainInfoBLE value)
		{
			// OTC values use their own encoding; Dooku values get the active program index
			// prepended to match the 14-byte layout that InternalRead produces.
			if (value.IsOTC)
			{
				await Write(GainDataUtility.CreateGainDataFromGainInfoOTC(value));
			}
			else if(value.IsDooku)
			{
				var gainData = GainDataUtility.CreateGainDataFromGainInfo(value);
				var newGainData = new byte[gainData.Length+1];
				var activeProgramIndexSelectorProperty = await platform.Get<GNCurrentActiveProgram>();
				newGainData[0] = activeProgramIndexSelectorProperty.GetCurrentActiveProgram();
				Array.Copy(gainData, 0, newGainData, 1, gainData.Length);
				await Write(newGainData);
			}
			
			else
			{
				await Write(GainDataUtility.CreateGainDataFromGainInfo(value));
			}
		}
	}
}
