/*
 * Declares an empty MonoBehaviour whose only member is a parameterless constructor.
 */
using UnityEngine;
using ScottGarland;
using SimpleSQL;

public class TestSceneScript : MonoBehaviour {
    public TestSceneScript() {
    }
}
