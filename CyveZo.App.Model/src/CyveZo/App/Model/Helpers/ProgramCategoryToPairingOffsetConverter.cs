namespace Model.Helpers
{
	public static class ProgramCategoryToPairingOffsetConverter
	{
		public static HIProximityPairingOffset GetProximityPairingOffset(ProgramCategory programCategory)
		{
			// Only the three SAS slot categories map to streamer offsets. Every other category
			// falls back to RemoteControl.
			switch (programCategory)
			{
				case ProgramCategory.SASSlotA:
					return HIProximityPairingOffset.StreamerA;
				case ProgramCategory.SASSlotB:
					return HIProximityPairingOffset.StreamerB;
				case ProgramCategory.SASSlotC:
					return HIProximityPairingOffset.StreamerC;
				default:
					return HIProximityPairingOffset.RemoteControl;
			}
		}
	}
}
