// Stand-in for RoR2 (absent here): HealthBar, a bar that follows a HealthComponent: it works out its segments (BarInfos) each frame and draws nothing.
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public partial class HealthBar : MonoBehaviour
    {
        public partial struct BarInfo
        {
            public bool enabled;
            public Color color;
            public Sprite sprite;
            public float normalizedXMin;
            public float normalizedXMax;
            public float sizeDelta;
        }

        public partial struct BarInfoCollection
        {
            public BarInfo trailingUnderHealthbarInfo;
            public BarInfo trailingOverHealthbarInfo;
            public BarInfo instantHealthbarInfo;
            public BarInfo regainableHealthBarInfo;
            public BarInfo lowHealthUnderBarInfo;
            public BarInfo flashBarInfo;
        }

        public HealthComponent source;
        public CharacterBody viewerBody;
        public HealthBarStyle _style;
        public HealthBarStyle _allyStyle;
        public RectTransform barContainer;
        public SpriteAsNumberManager spriteAsNumberManager;
        public TextMeshProUGUI currentHealthText;
        public TextMeshProUGUI fullHealthText;
        public float cachedFractionalValue = 1f;
        public float healthFractionVelocity;
        public float cachedRegainableHealthFractionalValue;
        public float regainableHealthFractionVelocity;
        public BarInfoCollection barInfoCollection;
        public bool healthCritical { get; private set; }
        public bool initialized { get; private set; }

        public HealthBarStyle style
        {
            get => _style;
            set => _style = value;
        }

        private void Awake()
        {
            if (!_style) _style = ScriptableObject.CreateInstance<HealthBarStyle>();
        }

        public void InitializeHealthBar()
        {
            initialized = true;
            if (!source) return;
            HealthComponent.HealthBarValues values = source.GetHealthBarValues();
            cachedFractionalValue = values.healthFraction;
            cachedRegainableHealthFractionalValue = values.regainableHealthFraction;
            healthFractionVelocity = regainableHealthFractionVelocity = 0f;
        }

        private void Update()
        {
            if (!source) return;
            HealthComponent.HealthBarValues values = source.GetHealthBarValues();
            float dt = Time.deltaTime;
            cachedFractionalValue = Trail(cachedFractionalValue, values.healthFraction, ref healthFractionVelocity, dt);
            cachedRegainableHealthFractionalValue = Trail(cachedRegainableHealthFractionalValue, values.regainableHealthFraction, ref regainableHealthFractionVelocity, dt);
            healthCritical = values.healthFraction < 0.3f && source.alive;
            UpdateBarInfos();
            if (currentHealthText) currentHealthText.text = Mathf.CeilToInt(source.health).ToString();
            if (fullHealthText) fullHealthText.text = Mathf.CeilToInt(source.fullHealth).ToString();
            if (spriteAsNumberManager) spriteAsNumberManager.SetHitPointValues(Mathf.CeilToInt(source.health), Mathf.CeilToInt(source.fullHealth));
        }

        // The trailing value follows the real one at a speed that grows while it lags (one bar per second per second).
        private static float Trail(float current, float target, ref float velocity, float dt)
        {
            if (current == target) { velocity = 0f; return current; }
            velocity += dt;
            return Mathf.MoveTowards(current, target, velocity * dt + dt);
        }

        public void UpdateBarInfos() => On.RoR2.UI.HealthBar.Chain_UpdateBarInfos(s => s.UpdateBarInfosBody())(this);

        private void UpdateBarInfosBody()
        {
            if (!source || !_style) return;
            HealthComponent.HealthBarValues values = source.GetHealthBarValues();
            float health = values.healthFraction;
            ref BarInfoCollection infos = ref barInfoCollection;
            // Only these six segments are worked out; shield, barrier, curse and the other kinds
            // that HealthBarStyle holds styles for get no segment, unlike RoR2, whose bar also
            // shows shield and barrier.
            infos.trailingUnderHealthbarInfo = Info(_style.trailingUnderHealthBarStyle, 0f, Mathf.Max(health, cachedFractionalValue));
            infos.trailingOverHealthbarInfo = Info(_style.trailingOverHealthBarStyle, 0f, Mathf.Min(health, cachedFractionalValue));
            infos.instantHealthbarInfo = Info(_style.instantHealthBarStyle, 0f, health);
            infos.regainableHealthBarInfo = Info(_style.regainableHealthStyle, health, health + cachedRegainableHealthFractionalValue);
            infos.regainableHealthBarInfo.enabled &= cachedRegainableHealthFractionalValue > 0f;
            infos.lowHealthUnderBarInfo = Info(_style.lowHealthUnderStyle, 0f, health);
            infos.lowHealthUnderBarInfo.enabled &= healthCritical;
            infos.flashBarInfo = Info(_style.flashBarStyle, 0f, health);
            infos.flashBarInfo.enabled &= healthCritical && _style.flashOnHealthCritical;
        }

        private static BarInfo Info(HealthBarStyle.BarStyle style, float min, float max) => new BarInfo
        {
            enabled = style.enabled && max > min,
            color = style.baseColor,
            sprite = style.sprite,
            normalizedXMin = Mathf.Clamp01(min),
            normalizedXMax = Mathf.Clamp01(max),
            sizeDelta = style.sizeDelta.y
        };
    }
}
