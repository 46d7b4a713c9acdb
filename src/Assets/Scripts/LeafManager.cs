/*
 * Spawns leaf effects just beyond the right edge of the camera view at random moments. Start takes
 * the camera from the game controller and starts an endless coroutine that waits 0 to 3 seconds of
 * fixed time and then spawns one leaf, while SpawnForFinalWave spawns thirty at once.
 */
using UnityEngine;
using System.Collections;

public class LeafManager : MonoBehaviour
{
    [SerializeField]
    private FxLeaf leafPrefab;

    private GameController gameController;
    private Camera mainCamera;


    private void Start()
    {
        gameController = GameController.Instance;
        mainCamera = gameController.MainCamera;

        StartCoroutine(CoMain());
    }

    private IEnumerator CoMain()
    {
        while (true)
        {
            var delay = Random.Range(0f, 3f);
            var endTime = Time.fixedTime + delay;

            while (Time.fixedTime < endTime)
            {
                yield return new WaitForFixedUpdate();
            }

            SpawnLeaf();
        }
    }

    private void SpawnLeaf()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Vector3 cameraPos = mainCamera.transform.position;
        cameraPos.z = 0;
        // This is the camera's half-width in world units when the camera covers the screen height:
        // pixel width times orthographic size over screen height.
        float correctedWidth = mainCamera.pixelWidth * mainCamera.orthographicSize / Screen.height;

        var nextLeaf = Instantiate(leafPrefab);
        nextLeaf.PlayAnimation();

        var pos = cameraPos + new Vector3(
                       correctedWidth + 30 * 20 / 30f + Random.Range(0, 200), Random.Range(-20, 140), -100);
        nextLeaf.transform.position = pos;
    }

    public void SpawnForFinalWave()
    {
        for (int i = 0; i < 30; i++)
        {
            SpawnLeaf();
        }
    }
}
