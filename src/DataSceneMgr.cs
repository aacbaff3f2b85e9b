/*
 * Empty MonoBehaviour: the class has no fields or methods.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DataSceneMgr : MonoBehaviour
{

}
