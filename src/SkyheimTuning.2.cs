/*
 * Tuning asset that is loaded by name through AssetManager on its first read; the load is retried
 * while the result is still null.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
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
