/*
 * Holds a news list as a ScriptableObject asset, which the news panel loads as the "news" bundle.
 * Each entry carries an id, two images, and titles and descriptions in four languages. The
 * language codes "ru", "en", "ch" and "kor" select the fields; any other code matches nothing.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "News bundle", menuName = "ScriptableObject/News")]
[System.Serializable]
public class NewsHolder : ScriptableObject
{
    [System.Serializable]
    public class NewsObject
    {
        /// <summary>
        /// NewsPanel uses this value as the entry's identity when it tracks which items were read.
        /// </summary>
        public int id;
        public Sprite icon;
        public Sprite banner;
        public string title_ru;
        public string title_en;
        public string title_ch;
        public string title_kor;
        public string desc_ru;
        public string desc_en;
        public string desc_ch;
        public string desc_kor;

        /// <summary>
        /// Tries the titles in the fixed order ru, en, ch, kor and returns the first non-empty one,
        /// or a fixed placeholder when all are empty.
        /// </summary>
        public string GetUsableTitle()
        {
            if (!string.IsNullOrEmpty(title_ru))
                return title_ru;

            if (!string.IsNullOrEmpty(title_en))
                return title_en;

            if (!string.IsNullOrEmpty(title_ch))
                return title_ch;

            if (!string.IsNullOrEmpty(title_kor))
                return title_kor;

            return "Без заголовка";
        }

        /// <summary>
        /// An entry counts for a language only if its title in that language is non-empty; the
        /// description is not checked.
        /// </summary>
        public bool UsableForLang(string lang)
        {
            if (lang == "ru" && !string.IsNullOrEmpty(title_ru))
                return true;

            if (lang == "en" && !string.IsNullOrEmpty(title_en))
                return true;

            if (lang == "ch" && !string.IsNullOrEmpty(title_ch))
                return true;

            if (lang == "kor" && !string.IsNullOrEmpty(title_kor))
                return true;

            return false;
        }

        /// <summary>
        /// Unlike GetUsableTitle, this has no fallback: it may return null or empty for a known
        /// language, and returns empty for an unknown one.
        /// </summary>
        public string GetTitle(string lang)
        {
            if (lang == "ru")
                return title_ru;

            if (lang == "en")
                return title_en;

            if (lang == "ch")
                return title_ch;

            if (lang == "kor")
                return title_kor;

            return string.Empty;
        }

        public string GetDescription(string lang)
        {
            if (lang == "ru")
                return desc_ru;

            if (lang == "en")
                return desc_en;

            if (lang == "ch")
                return desc_ch;

            if (lang == "kor")
                return desc_kor;

            return string.Empty;
        }
    }

    [SerializeField]
    public int lastId;
    [SerializeField]
    public List<NewsObject> list = new List<NewsObject>();
}
