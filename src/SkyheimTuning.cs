/*
 * Tuning asset loaded by name through AssetManager on first access and cached in s_instance. A
 * null result is fetched again on the next access.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Skyheim/Tuning")]
public class SkyheimTuning : ScriptableObject
{
    private static SkyheimTuning s_instance;

    public static SkyheimTuning Tuning
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = AssetManager.GetAsset<SkyheimTuning>("skyheim_tuning");
            }

            return s_instance;
        }
    }
}
