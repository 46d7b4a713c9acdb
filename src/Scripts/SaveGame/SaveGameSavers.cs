/*
 * Exposes one shared SaveGameDefaultSaver instance as the default saver.
 */
namespace SaveGame {

	public static class SaveGameSavers {

		public static ISaver Default {
			get {
				return defaultSaver;
			}
		}



		static ISaver defaultSaver = new SaveGameDefaultSaver();
		
	}

}
