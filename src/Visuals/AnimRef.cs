namespace PhainonMod.Visuals
{
    /// <summary>
    /// One animator state a skill plays: its layer and state name, the float that scales its speed,
    /// the layers it moves to while the body moves, the exported clip whose sidecar times it, and
    /// whether the clip holds its last pose until released. <c>default</c> is the "off" reference.
    /// </summary>
    internal struct AnimRef
    {
        internal string layer;
        internal string state;
        /// <summary>Null plays the state unscaled.</summary>
        internal string rateParam;
        /// <summary>Null or empty keeps the clip on <see cref="layer"/> while moving.</summary>
        internal string[] movingLayers;
        /// <summary>Exported clip name, the key for <see cref="ClipData.TryGet"/>; null when the state has none.</summary>
        internal string clip;
        /// <summary>The clip holds its last pose until a release state is crossfaded in.</summary>
        internal bool holds;

        internal AnimRef(string layer, string state, string rateParam = null, string[] movingLayers = null, string clip = null, bool holds = false)
        {
            this.layer = layer;
            this.state = state;
            this.rateParam = rateParam;
            this.movingLayers = movingLayers;
            this.clip = clip;
            this.holds = holds;
        }

        /// <summary>
        /// A reference needs both a layer and a state; <c>default</c> has neither.
        /// </summary>
        internal bool IsValid => !string.IsNullOrEmpty(layer) && !string.IsNullOrEmpty(state);

        public override string ToString() => IsValid ? layer + "/" + state : "<off>";
    }
}
