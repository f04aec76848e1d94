/*
 * Registers the character's English display text with LanguageAPI. Token names are constants, and
 * AddTokens builds every string from the current Config values. Those values are formatted by Num,
 * Pct, PctWhole, S and M, then wrapped in rich-text style tags. Because the numbers are baked into
 * the text when AddTokens runs, config changes made afterwards are not reflected until it runs
 * again. Skill tokens are base names that AddSkill suffixes with _NAME and _DESCRIPTION, while
 * item tokens get _NAME, _PICKUP and _DESC.
 */
using R2API;
using UnityEngine;

namespace PhainonMod.Modules
{
    // String tokens the character builds on, kept together so moveset edits
    // (Skills.cs, SkillStates/) don't need to hunt for display strings.
    internal static class Tokens
    {
        internal const string Prefix = "PHAINON_";

        internal const string BodyName = "PHAINON_BODY_NAME";
        internal const string BodySubtitle = "PHAINON_BODY_SUBTITLE";
        internal const string BodyDescription = "PHAINON_BODY_DESCRIPTION";
        internal const string BodyLore = "PHAINON_BODY_LORE";
        internal const string BodyOutroFlavor = "PHAINON_BODY_OUTRO_FLAVOR";
        internal const string BodyOutroFlavorEndured = "PHAINON_BODY_OUTRO_FLAVOR_ENDURED";
        internal const string BodyOutroFailure = "PHAINON_BODY_OUTRO_FAILURE";
        internal const string PassiveName = "PHAINON_PASSIVE_NAME";
        internal const string SkinDefault = "PHAINON_SKIN_DEFAULT_NAME";
        internal const string PassiveDescription = "PHAINON_PASSIVE_DESCRIPTION";
        internal const string PassiveKeywords = "PHAINON_PASSIVE_KEYWORDS";

        internal const string KhaslanaName = "PHAINON_KHASLANA_BODY_NAME";
        internal const string KhaslanaSubtitle = "PHAINON_KHASLANA_BODY_SUBTITLE";
        internal const string KhaslanaDescription = "PHAINON_KHASLANA_BODY_DESCRIPTION";
        internal const string KhaslanaInfoName = "PHAINON_INFO_KHASLANA_NAME";

        /// <summary>
        /// These are base names: AddSkill appends suffixes, so Slash is registered as
        /// PHAINON_PRIMARY_SLASH_NAME and PHAINON_PRIMARY_SLASH_DESCRIPTION.
        /// </summary>
        internal const string Slash = "PHAINON_PRIMARY_SLASH";
        internal const string LetThereBeLight = "PHAINON_SECONDARY_LIGHT";
        internal const string Stride = "PHAINON_UTILITY_STRIDE";
        internal const string BeginningOfTheEnd = "PHAINON_SPECIAL_BEGINNING";
        internal const string BeginningOfTheEndScepter = "PHAINON_SPECIAL_BEGINNING_SCEPTER";
        internal const string Transformation = "PHAINON_SPECIAL_TRANSFORM";

        /// <summary>
        /// Reached only through TransformTitle, which wraps it in the gold colour tag.
        /// </summary>
        private const string TransformName = "He Who Bears the World Must Burn";

        internal const string Bloodthorn = "PHAINON_KHASLANA_PRIMARY_BLOODTHORN";
        internal const string Soulscorch = "PHAINON_KHASLANA_SECONDARY_SOULSCORCH";
        internal const string Flares = "PHAINON_KHASLANA_UTILITY_FLARES";
        internal const string Stardeath = "PHAINON_KHASLANA_SPECIAL_STARDEATH";
        internal const string StardeathScepter = "PHAINON_KHASLANA_SPECIAL_STARDEATH_SCEPTER";

        /// <summary>
        /// AddTokens registers no text for this token, so its wording comes from a definition
        /// outside this class.
        /// </summary>
        internal const string KeywordAgile = "KEYWORD_AGILE";
        internal const string KeywordCoreflame = "PHAINON_KEYWORD_COREFLAME";
        internal const string KeywordScourge = "PHAINON_KEYWORD_SCOURGE";
        internal const string KeywordEidolon = "PHAINON_KEYWORD_EIDOLON";
        internal const string KeywordFinalHit = "PHAINON_KEYWORD_FINAL_HIT";
        internal const string KeywordItems = "PHAINON_KEYWORD_ITEM_CONVERSION";
        internal const string KeywordBrace = "PHAINON_KEYWORD_BRACE";
        internal const string KeywordKhaslana = "PHAINON_KEYWORD_KHASLANA";

        /// <summary>
        /// Base names for AddItem, which appends _NAME, _PICKUP and _DESC (not _DESCRIPTION).
        /// </summary>
        internal const string ItemCoreflame = "PHAINON_ITEM_COREFLAME";
        internal const string ItemScourge = "PHAINON_ITEM_SCOURGE";
        internal const string ItemEidolon = "PHAINON_ITEM_EIDOLON";
        internal const string ItemKhaslanaActive = "PHAINON_ITEM_KHASLANA_ACTIVE";
        internal const string ItemScepterCharge = "PHAINON_ITEM_SCEPTER_CHARGE";

        /// <summary>
        /// Registered as-is, with no suffix.
        /// </summary>
        internal const string HudHold = "PHAINON_HUD_HOLD";

        /// <summary>
        /// Every Config entry read here must already be bound, since each .Value is read on the
        /// spot.
        /// </summary>
        internal static void AddTokens()
        {
            // Pct treats config values as fractions: a slash damage of 2.5 becomes "250%".
            string slashDamage = Pct(Config.slashDamage.Value);
            string lightDamage = Pct(Config.letThereBeLightDamage.Value);
            int lightGain = Config.letThereBeLightCoreflame.Value;
            string beginningDamage = Pct(Config.beginningOfTheEndDamage.Value);
            // The "0" format rounds to a whole number with no grouping, so 1234.6 becomes "1235".
            string executeHealth = Config.beginningOfTheEndExecuteMaxHealth.Value.ToString("0");
            string scepterExecuteHealth = Config.beginningOfTheEndScepterExecuteMaxHealth.Value.ToString("0");
            // These counts are literals, not Config reads, so the displayed text changes only when
            // they are edited here.
            int transformCost = 12;
            int transformGain = 4;

            // Enemy numbers describe the Eidolon-0 multiplier, the base the player sees at run start
            float k = Config.KhaslanaEidolonSkillFactor(0);
            // Appended to each Khaslana skill description after its own text.
            string eidolonScaling = " " + Dmg("Scales with Recurrence.");
            // PctWhole rounds to a whole percent: a value of 0.4485 at k = 1 shows as "45%".
            string bloodthornDamage = PctWhole(Config.bloodthornFirstDamage.Value * k);
            string bloodthornSecondDamage = PctWhole(Config.bloodthornSecondDamage.Value * k);
            string bloodthornBlast = PctWhole(Config.bloodthornBlastDamage.Value * k);
            string soulscorchDamage = PctWhole(Config.soulscorchDamage.Value * k);
            string soulscorchShared = PctWhole(Config.soulscorchSharedDamage.Value * k);
            int stardeathCost = 4;
            // The meteor count is read from StardeathVerdict.miniCount rather than from Config.
            int meteorCount = PhainonMod.SkillStates.Khaslana.StardeathVerdict.miniCount;
            string stardeathMinis = PctWhole(Config.stardeathMiniDamage.Value * k);
            string stardeathGiant = PctWhole(Config.stardeathGiantDamage.Value * k);

            string khaslanaHealthBonusAtZero = Pct(Config.khaslanaHealthBonusAtZeroEidolon.Value);
            string khaslanaHealthBonus = Pct(Config.khaslanaHealthBonus.Value);
            // If the zero-Recurrence and full values print the same, one value is shown; otherwise
            // a range is built. For 0.2 and 0.5, the result is "20" + "-" + "50%" = "20-50%".
            string khaslanaHealthGrowth = khaslanaHealthBonusAtZero == khaslanaHealthBonus
                ? khaslanaHealthBonusAtZero
                : khaslanaHealthBonusAtZero.TrimEnd('%') + "-" + khaslanaHealthBonus;
            string khaslanaDamageBonusAtZero = Pct(Config.khaslanaDamageBonusAtZeroEidolon.Value);
            string khaslanaDamageBonus = Pct(Config.khaslanaDamageBonus.Value);
            string khaslanaDamageGrowth = khaslanaDamageBonusAtZero == khaslanaDamageBonus
                ? khaslanaDamageBonusAtZero
                : khaslanaDamageBonusAtZero.TrimEnd('%') + "-" + khaslanaDamageBonus;
            string khaslanaMoveBonus = Pct(Config.khaslanaMoveSpeedBonus.Value);
            string khaslanaHeal = Pct(Config.khaslanaHealPerCast.Value);
            string khaslanaBaseDuration = S(Config.khaslanaBaseDuration.Value);
            string khaslanaGrowth = S(Config.khaslanaDurationPerEidolon.Value);
            // Gates every "+x per Recurrence" clause below, so a growth of 0 drops them from all
            // texts.
            bool khaslanaDurationGrows = Config.khaslanaDurationPerEidolon.Value > 0f;

            int recurrenceMax = 6;
            // A multiplier of 1.1 reads "x1.1".
            string recurrenceGrowth = "x" + Num(Config.eidolonDamageMultiplier.Value);
            string finalHit = PctWhole(Config.finalHitDamage.Value * Config.KhaslanaEidolonSkillFactor(0));
            int finalGain = Config.formEndCoreflame.Value;
            int startCoreflame = 1;
            int itemGain = Config.itemPickupCoreflame.Value;
            int hurtCoreflame = Config.hurtCoreflame.Value;
            string hurtCooldown = S(Config.hurtCoreflameCooldown.Value);
            int coreflameMax = 15;
            int coreflameBoostRecurrence = 5;
            int coreflameBoostMultiplier = 2;
            int recurrencePauseUnlock = 2;
            int recurrenceArmorUnlock = 2;
            string khaslanaArmorPen = Pct(Config.khaslanaArmorPen.Value);
            int scourgeMax = 7;
            int scepterChargePerCast = 6;
            // The config holds a total multiplier, so 1 is subtracted to show only the bonus: 1.5
            // becomes "50%".
            string scepterDamageBonus = Pct(Config.stardeathScepterDamage.Value - 1f);

            // Gold-tinted name inserted into the body description's sentences.
            string khaslana = Gold("Khaslana");

            // ---------------- Phainon's body ----------------

            LanguageAPI.Add(BodyName, "Phainon");
            LanguageAPI.Add(BodySubtitle, "The Deliverer");
            // Each conditional is wrapped in parentheses because + binds tighter than ?:. Without
            // them, the whole string built so far would become the condition.
            // Recurrence(recurrenceMax) with 6 prints "Eternal Recurrence".
            LanguageAPI.Add(BodyDescription,
                "The Nameless hero, Khaslana. The Chrysos Heir carrying the Coreflame " +
                "of \"Worldbearing,\" memorizes the ideals of all worlds, carries " +
                "the fate of multitudes, and brings the first light of dawn to the new world." +
                "\n\n<i>\"But if dawn should never come, let this fury consume this body, and rise as tomorrow's blazing sun!\"</i>" +
                "<style=cSub>" +
                "\n\n< ! > " + (hurtCoreflame > 0
                    ? "Let There Be Light, new items and taking damage"
                    : "Let There Be Light and new items") + " build Coreflame. " +
                string.Format("At {0}, hold your special to transform into {1}.", transformCost, khaslana) + "\n\n" +
                "< ! > Beginning of the End hits every enemy around your target and executes " +
                "small monsters outright. Aim it at the heart of a crowd.\n\n" +
                string.Format("< ! > {0} can't die. When his time runs out or a hit would kill him, he ends in the Final Hit and you return as Phainon at full health.", khaslana) + "\n\n" +
                "< ! > Every Final Hit grants a Recurrence, which strengthens both forms. " +
                "At " + Recurrence(recurrenceMax) + ", " + khaslana + " has no time limit.\n\n" +
                "< ! > On-hit and on-kill items never trigger for him. They add damage instead, and so does attack speed.\n" +
                "</style>");
            LanguageAPI.Add(BodyLore, "Remember the past, become the hero of tomorrow.");
            // {0} and {1} are left as format placeholders in the registered text; they are filled
            // wherever the token is formatted, not here.
            LanguageAPI.Add(BodyOutroFlavor, "..and so he left, bearing the blazing sun. Until the pale dawn breaks...\n\nEternal Recurrence: {0}");
            LanguageAPI.Add(BodyOutroFlavorEndured, "..and so he left, as he had {1} times before. And once again, he endured.\n\nEternal Recurrence: {0}");
            LanguageAPI.Add(BodyOutroFailure, "..and so he fell, with {0} cycles of hatred integrated into the Scepter.");
            LanguageAPI.Add(SkinDefault, "Default");

            LanguageAPI.Add(PassiveName, "Pyric Corpus");
            // When hurtCoreflame is 0, the whole "when hurt" clause, including its cooldown, is
            // left out rather than showing zero.
            LanguageAPI.Add(PassiveDescription,
                "Start the run with " + Dmg(startCoreflame + " Coreflame") + ", kept across stages. " +
                "Gain " + Dmg(lightGain.ToString()) + " per Let There Be Light, " +
                Dmg(itemGain.ToString()) + " per new item, " +
                (hurtCoreflame > 0 ? Dmg(hurtCoreflame.ToString()) + " when hurt (every " + Util(hurtCooldown) + ") " : "") +
                "and " + Dmg(finalGain.ToString()) + " when Khaslana ends. " +
                "At " + Dmg(transformCost + " Coreflame") + ", hold your special for " + TransformTitle + ".");

            // ---------------- Khaslana and the skills ----------------

            LanguageAPI.Add(KhaslanaName, "Khaslana");
            LanguageAPI.Add(KhaslanaSubtitle, "The Deliverer, Unbound");
            LanguageAPI.Add(KhaslanaInfoName, "Fate: Divine Vessel");
            // The duration parenthetical appears only when the per-Recurrence growth is positive.
            // khaslanaBlockSummons picks which closing sentence about summons is used.
            LanguageAPI.Add(KhaslanaDescription,
                "Lasts " + Util(khaslanaBaseDuration) + (khaslanaDurationGrows ? " (" + Util("+" + khaslanaGrowth) + " per Recurrence)" : "") + ". " +
                Health("+" + khaslanaHealthGrowth + " max health") + ", " +
                Dmg("+" + khaslanaDamageGrowth + " damage") + " (both grow with Recurrence), " +
                Util("+" + khaslanaMoveBonus + " movement speed") + ". " +
                Util("Fly") + ", ignore " + Util("debuffs") + ", " +
                Heal("heal " + khaslanaHeal + " HP") + " on every attack." +
                (Config.khaslanaBlockSummons.Value
                    ? " Khaslana cannot have summons and departs any existing summons."
                    : " Khaslana departs any existing summons."));

            // AddSkill registers both the _NAME and the _DESCRIPTION token from one call.
            AddSkill(Slash, "Slash",
                "Swing your greatsword for " + Dmg(slashDamage + " damage") + ".");

            AddSkill(LetThereBeLight, "Let There Be Light",
                "Dash to the " + Util("locked target") + " and sweep for " + Dmg(lightDamage + " damage") + ". Gain " + Dmg(lightGain + " Coreflame") + ".");

            AddSkill(Stride, "Stride to Deliverance",
                Util("Agile") + ". " + Util("Dash") + " swiftly towards where you're looking.");

            // Shared by the normal and Scepter versions; the Scepter one only appends ScepterLine,
            // which starts on a new line.
            string beginningDescription = "Blast the " + Util("locked target") + " and every enemy near it for " + Dmg(beginningDamage + " damage") + ", " +
                Health("executing") + " small monsters. " + Util("Hold") + " at " + Dmg(transformCost + " Coreflame") + " to transform.";
            AddSkill(BeginningOfTheEnd, "Beginning of the End", beginningDescription);
            AddSkill(BeginningOfTheEndScepter, "Beginning of the End",
                beginningDescription + ScepterLine("Executes monsters with up to " + scepterExecuteHealth + " base health instead of " + executeHealth + "."));

            AddSkill(Transformation, TransformTitle,
                "Spend " + Dmg(transformCost + " Coreflame") + " to become " + Util("Khaslana") + ". Invulnerable while transforming.");

            // 2 + " Scourge" is int-to-string concatenation, giving "2 Scourge". Only the second
            // hit's figure carries the " damage" suffix.
            AddSkill(Bloodthorn, "Creation: Bloodthorn Ferry",
                "Dash in and strike twice for " + Dmg(bloodthornDamage) + " and " + Dmg(bloodthornSecondDamage + " damage") + ". The second cut explodes around the blade for " + Dmg(bloodthornBlast) + ". Gain " + Dmg(2 + " Scourge") + "." + eidolonScaling);

            string soulscorchDescription = "Cleave a huge line for " + Dmg(soulscorchDamage + " damage") +
                    " to each enemy, plus " + Dmg(soulscorchShared) +
                    " split among them. Gain " + Dmg("1 Scourge") + " per enemy hit.";
            // With legacySoulscorch off, the hold-to-counter sentence is added; with it on, only
            // the cleave text remains. eidolonScaling follows in either case.
            if (!Config.legacySoulscorch.Value)
                soulscorchDescription += " " + Util("Hold") + " to " + Util("counter") + " first: block " +
                    Util(PctWhole(Config.soulscorchBraceDamageReduction.Value)) + " of all damage and taunt enemies, gaining " + Dmg("1 Scourge") + " per enemy taunted instead. Damage blocked " + Dmg("empowers the cleave") + ".";
            AddSkill(Soulscorch, "Calamity: Soulscorch Edict", soulscorchDescription + eidolonScaling);
            // PctWhole turns a reduction of 0.7 into "70%", and Num turns a projectile speed of
            // 1.5 into "x1.5".
            AddKeyword(KeywordBrace, "Counter",
                "Hold up to " + S(Config.soulscorchBraceMaxHold.Value) + ": take " +
                PctWhole(Config.soulscorchBraceDamageReduction.Value) + " less damage, move at " +
                PctWhole(Config.soulscorchBraceMoveSpeed.Value) + " speed, and the form's timer pauses. " +
                "Enemies within " + M(Config.soulscorchBraceFieldRadius.Value) +
                " are taunted with +" + PctWhole(Config.soulscorchTauntAttackSpeed.Value) +
                " attack speed, no cooldowns and x" + Num(Config.soulscorchTauntProjectileSpeed.Value) +
                " projectile speed.");

            AddSkill(Flares, "Flares of the Blazing Sun",
                Util("Agile") + ". " + Util("Dash") + " through enemies to behind the " + Util("locked target") + ".");

            // Shared by both Stardeath tokens; the Scepter version appends the Charge line on its
            // own line.
            string stardeathDescription = "Spend " + Dmg(stardeathCost + " Scourge") + ". " +
                Dmg(meteorCount + " meteors") + " strike enemies across the stage for " + Dmg(stardeathMinis) +
                " each, then a giant one deals " + Dmg(stardeathGiant + " damage") +
                " split among them all. Bigger crowds bring more meteors." + eidolonScaling;
            AddSkill(Stardeath, "Foundation: Stardeath Verdict", stardeathDescription);
            AddSkill(StardeathScepter, "Foundation: Stardeath Verdict",
                stardeathDescription +
                ScepterLine("Hits build Charge. At " + scepterChargePerCast + " Charge, cast it twice in a row for one Scourge cost, both " +
                            "with +" + scepterDamageBonus + " total damage."));

            // ---------------- Keywords ----------------

            AddKeyword(KeywordCoreflame, "Coreflame",
                "Phainon's special resource, kept for the run (max " + coreflameMax + "). " +
                "Gained from Let There Be Light, new items, " + (hurtCoreflame > 0 ? "taking damage " : "") + "and each Final Hit. " +
                "At " + transformCost + ", you can transform.");
            // The "+4 when a stage starts as Khaslana" figure is a literal here, separate from
            // transformGain.
            AddKeyword(KeywordScourge, "Scourge",
                "Khaslana's resource (max " + scourgeMax + "), kept across stages. " +
                "+" + transformGain + " on transforming, " + "+" + 4 + " when a stage starts as Khaslana. " +
                "Foundation: Stardeath Verdict spends " + stardeathCost + ".");
            // With both unlocks at 2, this yields one sentence starting "2nd Recurrence";
            // differing values give two separate sentences, one per unlock.
            string recurrenceExtras = recurrenceArmorUnlock == recurrencePauseUnlock
                ? Recurrence(recurrenceArmorUnlock) + ": ignore " + khaslanaArmorPen + " armor, and Stardeath Verdict pauses the timer. "
                : Recurrence(recurrenceArmorUnlock) + ": ignore " + khaslanaArmorPen + " armor. " +
                  Recurrence(recurrencePauseUnlock) + ": Stardeath Verdict pauses the timer. ";
            // The damage clause appears only when the multiplier is above 1. The result is reused
            // for both the Recurrence keyword and PassiveKeywords.
            string recurrenceDescription = string.Format("+1 per Final Hit, kept for the run, up to {0} (never more than the stages ", recurrenceMax) +
                "reached). Each " + (Config.eidolonDamageMultiplier.Value > 1f ? "adds " + recurrenceGrowth + " damage, " : "") +
                "raises the power he gains from items and increases Khaslana's skill damage" + (khaslanaDurationGrows ? " and +" + khaslanaGrowth + " of Khaslana" : "") + ". " +
                recurrenceExtras +
                string.Format("{0}: x{1} Coreflame gains (not the Final Hit's). {2}: no time ", Recurrence(coreflameBoostRecurrence), coreflameBoostMultiplier, Recurrence(recurrenceMax)) +
                "limit, and Stardeath Verdict adds true damage.";
            AddKeyword(KeywordEidolon, "Recurrence", recurrenceDescription);
            LanguageAPI.Add(HudHold, "Hold");
            // The idle-pause clause is added only when khaslanaIdlePause is on, and the summons
            // sentence only when khaslanaBlockSummons is on.
            AddKeyword(KeywordKhaslana, "Khaslana",
                "Lasts " + khaslanaBaseDuration + (khaslanaDurationGrows ? " (+" + khaslanaGrowth + " per Recurrence)" : "") +
                (Config.khaslanaIdlePause.Value ? "; the timer pauses while you neither move nor use a skill" : "") + ". " +
                "+" + khaslanaHealthGrowth + " max health, +" + khaslanaDamageGrowth + " damage (both grow with Recurrence). Flies, ignores debuffs, " +
                "heals " + khaslanaHeal + " HP on every attack." +
                (Config.khaslanaBlockSummons.Value ? " Khaslana cannot have summons." : ""));
            // Uses the same Eidolon-0 factor as the skill numbers, so the printed figure is the
            // run-start value.
            AddKeyword(KeywordFinalHit, "Final Hit",
                "Instead of dying, Khaslana deals " + finalHit + " damage split across every enemy on the stage, then returns as " +
                string.Format("Phainon at full health with +{0} Coreflame and +1 Recurrence. ", finalGain) + Dmg("Scales with Recurrence."));

            // Built once and used twice: as its own keyword token and inside PassiveKeywords.
            string itemConversion = ItemConversionText();
            AddKeyword(KeywordItems, "Item Conversion", itemConversion);
            // Two keyword blocks joined by a blank line under a single token.
            LanguageAPI.Add(PassiveKeywords, Keyword("Item Conversion", itemConversion) + "\n\n" + Keyword("Recurrence", recurrenceDescription));

            // ---------------- Items (hidden counters) ----------------

            AddItem(ItemCoreflame, "Coreflame", "Phainon's Coreflame.", "Hidden counter: Phainon's Coreflame.");
            AddItem(ItemScourge, "Scourge", "Khaslana's Scourge.", string.Format("Hidden counter: Khaslana's Scourge (max {0}).", scourgeMax));
            // The duration part is included only when Khaslana's duration grows per Recurrence.
            AddItem(ItemEidolon, "Recurrence", "Phainon's Recurrence.",
                "Hidden counter: each Recurrence " + (khaslanaDurationGrows ? "extends Khaslana by " + khaslanaGrowth + " and " : "") +
                string.Format("multiplies damage by {0} (max {1}).", Num(Config.eidolonDamageMultiplier.Value), recurrenceMax));
            AddItem(ItemKhaslanaActive, "Khaslana", "Phainon is Khaslana.", "Hidden flag: 1 while Phainon is in Khaslana form.");
            // The Charge maximum of 8 is a literal in this text.
            AddItem(ItemScepterCharge, "Charge", "Khaslana's Charge.",
                string.Format("Hidden counter: Khaslana's Charge with the Ancient Scepter (max {0}).", 8));
        }

        /// <summary>
        /// A positive attackSpeedConversion selects the sentence saying attack speed becomes
        /// damage; zero or less selects the other.
        /// </summary>
        private static string ItemConversionText()
        {
            return "On-hit and on-kill items never trigger. Each stack adds damage instead, more for rarer tiers and with each " +
                   "Recurrence. " + (Config.attackSpeedConversion.Value > 0f
                       ? "Attack speed also becomes damage."
                       : "Attack speed does nothing for him.");
        }

        // Ladder unlocks spelled out as ordinals, "1st, 2nd and 3rd".
        private static string Recurrence(int count)
        {
            // Any count of 6 or more returns the top-tier name, so Recurrence(recurrenceMax) is
            // "Eternal Recurrence".
            if (count >= 6)
                return "Eternal Recurrence";
            // The suffix comes from the last digit, with 11 to 13 forced to "th": 2 gives "2nd
            // Recurrence", 5 gives "5th Recurrence", and 0 gives "0th Recurrence".
            int teen = count % 100;
            string suffix = teen >= 11 && teen <= 13 ? "th"
                          : count % 10 == 1 ? "st" : count % 10 == 2 ? "nd" : count % 10 == 3 ? "rd" : "th";
            return count + suffix + " Recurrence";
        }

        /// <summary>
        /// "0.##" keeps at most two decimals and drops trailing zeros: 3 gives "3", 2.5 gives
        /// "2.5", and 1.234 gives "1.23".
        /// </summary>
        private static string Num(float value)
        {
            // "0.##" formatted, invariant culture, so a comma-decimal locale reads the same numbers.
            return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// No rounding beyond Num's two decimals, so 0.4485 shows as "44.85%".
        /// </summary>
        private static string Pct(float fraction)
        {
            return Num(fraction * 100f) + "%";
        }

        // Round-number readouts ("45%") read cleaner than "44.85%" where the value is read by a player
        private static string PctWhole(float fraction)
        {
            // Mathf.Round sends halves to the even neighbour: 0.125 becomes 12.5, which rounds to
            // 12 and shows as "12%".
            return Num(Mathf.Round(fraction * 100f)) + "%";
        }

        /// <summary>
        /// The unit follows after a space: 12 gives "12 m".
        /// </summary>
        private static string M(float metres)
        {
            return Num(metres) + " m";
        }

        /// <summary>
        /// The unit follows after a space: 2.5 gives "2.5 s".
        /// </summary>
        private static string S(float seconds)
        {
            return Num(seconds) + " s";
        }

        /// <summary>
        /// Each wrapper closes its tag, so the style ends with the wrapped text and nesting stays
        /// balanced.
        /// </summary>
        private static string Dmg(string text)
        {
            return "<style=cIsDamage>" + text + "</style>";
        }

        private static string Util(string text)
        {
            return "<style=cIsUtility>" + text + "</style>";
        }

        private static string Health(string text)
        {
            return "<style=cIsHealth>" + text + "</style>";
        }

        private static string Heal(string text)
        {
            return "<style=cIsHealing>" + text + "</style>";
        }

        /// <summary>
        /// A hex colour tag rather than a named style.
        /// </summary>
        private static string Gold(string text)
        {
            return "<color=#FFCC4D>" + text + "</color>";
        }

        /// <summary>
        /// Rebuilt on every access by wrapping TransformName in Gold.
        /// </summary>
        private static string TransformTitle
        {
            get { return Gold(TransformName); }
        }

        /// <summary>
        /// The leading newline puts the Scepter note on its own line below the base description,
        /// tinted purple.
        /// </summary>
        private static string ScepterLine(string text)
        {
            return "\n<color=#d299ff>SCEPTER: " + text + "</color>";
        }

        // A keyword is written the way every vanilla keyword appears, a keyword name followed by its text
        private static string Keyword(string name, string text)
        {
            return "<style=cKeywordName>" + name + "</style><style=cSub>" + text + "</style>";
        }

        /// <summary>
        /// The token's text holds both the keyword name and its body, formatted by Keyword.
        /// </summary>
        private static void AddKeyword(string token, string name, string text)
        {
            LanguageAPI.Add(token, Keyword(name, text));
        }

        private static void AddSkill(string token, string name, string description)
        {
            LanguageAPI.Add(token + "_NAME", name);
            LanguageAPI.Add(token + "_DESCRIPTION", description);
        }

        /// <summary>
        /// Items use the _DESC suffix, unlike the _DESCRIPTION that AddSkill uses.
        /// </summary>
        private static void AddItem(string token, string name, string pickup, string description)
        {
            LanguageAPI.Add(token + "_NAME", name);
            LanguageAPI.Add(token + "_PICKUP", pickup);
            LanguageAPI.Add(token + "_DESC", description);
        }
    }
}
