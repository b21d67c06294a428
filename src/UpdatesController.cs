using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene "Updates": preloads every bundle named in the versions file while the progress bar fills,
/// waits for the flag bundle, then opens the main scene.
/// </summary>
public class UpdatesController : MonoBehaviour
{
    IEnumerator Start()
    {
        var bundles = new List<string>(BundlesManager.versions.Keys);
        if (Gui.self && Gui.self.progress)
            Gui.self.progress.SetValues(0, bundles.Count, 0);

        yield return Core.Coroutine(BundlesManager.Preload(bundles, OnProgress));

        Flag.LoadBundle();
        while (!Flag.Bundle)
            yield return null;

        SceneManager.LoadScene("Main");
    }

    void OnProgress(int loaded)
    {
        if (Gui.self && Gui.self.progress)
            Gui.self.progress.Value = loaded;
    }
}
