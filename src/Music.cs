/*
 * Keeps its audio source alive across scene loads and reachable statically, then opens the level
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Music : MonoBehaviour
{
    public static Music I;
    public AudioSource audioSource;
    
    void Start()
    {
        I = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.LoadScene("level");
        
    }
}
