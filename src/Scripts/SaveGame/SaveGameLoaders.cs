/*
 * Exposes one shared SaveGameDefaultLoader instance as the default loader.
 */
namespace SaveGame {

	public static class SaveGameLoaders {

		public static ILoader Default {
			get {
				return defaultLoader;
			}
		}
			
		static ILoader defaultLoader = new SaveGameDefaultLoader();

	}

}
