/*
 * Singleton hub that holds every registered scene element and forwards each GameTimer step to
 * their HandleOnStep in registration order. At game over it calls Unhandle on all of them. At
 * level unload it replaces the list with an empty one, so elements must register again.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneElementsEventsController : MonoBehaviour
{
    // Singleton
    static SceneElementsEventsController instance = null;

    public static SceneElementsEventsController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(SceneElementsEventsController)) as SceneElementsEventsController;
                if (instance == null)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    private List<SceneElementBase> sceneElementTab;

    /// <summary>
    /// Creating the list in Awake lets elements register from their own Start.
    /// </summary>
    void Awake()
    {
        InitializeLists();
    }

    /// <summary>
    /// Requires GameTimer, GameManager and LevelManager instances to exist at this point.
    /// </summary>
    void Start()
    {
        GameTimer.Instance.OnStep += HandleOnStep;
        GameManager.Instance.OnGameOver += HandleGameOver;
        LevelManager.Instance.OnLevelUnload += InitializeLists;
    }

    void InitializeLists()
    {
        sceneElementTab = new List<SceneElementBase>();
    }

    public void AddElement(SceneElementBase element)
    {
        // Covers a registration that arrives before Awake has run.
        if (sceneElementTab == null)
        {
            sceneElementTab = new List<SceneElementBase>();
        }

        sceneElementTab.Add(element);
    }

    void HandleOnStep(int stepNo)
    {
        for (int i = 0; i < sceneElementTab.Count; i++)
        {
            sceneElementTab[i].HandleOnStep(stepNo);
        }
    }

    void HandleGameOver()
    {
        for (int i = 0; i < sceneElementTab.Count; i++)
        {
            sceneElementTab[i].Unhandle();
        }
    }
}
