// Stand-in for UnityEngine.ParticleSystem (Unity engine): the main module's start colour and lifetime; no particles are simulated, Play and Stop show nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private Color startColorValue = Color.white;
		private float startLifetimeValue = 5f;
		public void Play() { }

		public void Stop() { }

		public MainModule main { get { return new MainModule(this); } }

		// As in Unity, a handle onto the system: what is set on it is set on the system.
		public struct MainModule
		{
			private readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) { this.system = system; }

			public MinMaxGradient startColor
			{
				get { return new MinMaxGradient(system.startColorValue); }
				// Only the single colour is kept; Unity also keeps gradient and two-colour modes.
				set { system.startColorValue = value.color; }
			}

			public MinMaxCurve startLifetime
			{
				get { return new MinMaxCurve(system.startLifetimeValue); }
			}
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) { this.color = color; }

			public Color color { get; set; }
		}

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) { this.constant = constant; }

			public float constant { get; set; }
		}
	}
}
