// Stand-in for Unity (absent here): ParticleSystem holding its modules' values (module structs read and write the system's fields), play state and an emitted-particle count; nothing simulates.
namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public partial class ParticleSystem : Component
    {
        private bool playing = true;
        private int emitted;

        private float mainDuration = 5f;
        private bool mainLoop = true, mainPrewarm, mainPlayOnAwake = true;
        private MinMaxCurve mainStartLifetime = 5f, mainStartSize = 1f, mainGravityModifier = 0f;
        private MinMaxGradient mainStartColor = Color.white;
        private float mainSimulationSpeed = 1f;
        private ParticleSystemSimulationSpace mainSimulationSpace = ParticleSystemSimulationSpace.Local;
        private ParticleSystemScalingMode mainScalingMode = ParticleSystemScalingMode.Local;
        private int mainMaxParticles = 1000;

        private bool emissionEnabled = true;
        private Burst[] emissionBursts = new Burst[0];

        private bool shapeEnabled = true;

        private bool colorOverLifetimeEnabled;
        private MinMaxGradient colorOverLifetimeColor = Color.white;

        private bool colorBySpeedEnabled;
        private MinMaxGradient colorBySpeedColor = Color.white;

        private bool trailsEnabled;
        private MinMaxGradient trailsColorOverLifetime = Color.white, trailsColorOverTrail = Color.white;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public ColorBySpeedModule colorBySpeed => new ColorBySpeedModule(this);
        public TrailModule trails => new TrailModule(this);

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true) { foreach (var s in Systems(withChildren)) s.playing = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var s in Systems(withChildren))
            {
                s.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) s.emitted = 0;
            }
        }
        public void Clear(bool withChildren = true) { foreach (var s in Systems(withChildren)) s.emitted = 0; }
        /// <summary>
        /// Only a counter rises here, capped at maxParticles (990 emitted plus Emit(20) gives
        /// 1000). Unity spawns real particles that die once their start lifetime runs out. This
        /// count never falls with time, so it drops only through Clear or a Stop with
        /// StopEmittingAndClear.
        /// </summary>
        public void Emit(int count) => emitted = Mathf.Min(mainMaxParticles, emitted + count);
        /// <summary>
        /// The EmitParams argument is ignored and only the count is added. Unity instead uses the
        /// given position, velocity, size, lifetime, colour and rotation in place of the module
        /// settings for those particles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        public partial struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float duration { get => system.mainDuration; set => system.mainDuration = value; }
            public bool loop { get => system.mainLoop; set => system.mainLoop = value; }
            public bool prewarm { get => system.mainPrewarm; set => system.mainPrewarm = value; }
            public bool playOnAwake { get => system.mainPlayOnAwake; set => system.mainPlayOnAwake = value; }
            public MinMaxCurve startLifetime { get => system.mainStartLifetime; set => system.mainStartLifetime = value; }
            public MinMaxCurve startSize { get => system.mainStartSize; set => system.mainStartSize = value; }
            public MinMaxCurve gravityModifier { get => system.mainGravityModifier; set => system.mainGravityModifier = value; }
            public MinMaxGradient startColor { get => system.mainStartColor; set => system.mainStartColor = value; }
            public float simulationSpeed { get => system.mainSimulationSpeed; set => system.mainSimulationSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => system.mainSimulationSpace; set => system.mainSimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => system.mainScalingMode; set => system.mainScalingMode = value; }
            public int maxParticles { get => system.mainMaxParticles; set => system.mainMaxParticles = value; }
        }

        public partial struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
            public int burstCount { get => system.emissionBursts.Length; set => System.Array.Resize(ref system.emissionBursts, value); }
            public int GetBursts(Burst[] bursts)
            {
                int n = Mathf.Min(bursts.Length, system.emissionBursts.Length);
                System.Array.Copy(system.emissionBursts, bursts, n);
                return n;
            }
            public void SetBursts(Burst[] bursts) => system.emissionBursts = (Burst[])bursts.Clone();
        }

        public partial struct ShapeModule
        {
            private readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.shapeEnabled; set => system.shapeEnabled = value; }
        }

        public partial struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;
            internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.colorOverLifetimeEnabled; set => system.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => system.colorOverLifetimeColor; set => system.colorOverLifetimeColor = value; }
        }

        public partial struct ColorBySpeedModule
        {
            private readonly ParticleSystem system;
            internal ColorBySpeedModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.colorBySpeedEnabled; set => system.colorBySpeedEnabled = value; }
            public MinMaxGradient color { get => system.colorBySpeedColor; set => system.colorBySpeedColor = value; }
        }

        public partial struct TrailModule
        {
            private readonly ParticleSystem system;
            internal TrailModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.trailsEnabled; set => system.trailsEnabled = value; }
            public MinMaxGradient colorOverLifetime { get => system.trailsColorOverLifetime; set => system.trailsColorOverLifetime = value; }
            public MinMaxGradient colorOverTrail { get => system.trailsColorOverTrail; set => system.trailsColorOverTrail = value; }
        }

        public partial struct Burst
        {
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; }
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        public partial struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public Color startColor { get; set; }
            public float rotation { get; set; }
        }

        public partial struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curveMax { get; set; }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public partial struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Color color { get => colorMax; set => colorMin = colorMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }

    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
}
