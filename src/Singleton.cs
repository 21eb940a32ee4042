/*
 * Keeps one GameObject with this component across scene loads and immediately destroys later
 * duplicates.
 */
using UnityEngine;

public class Singleton : MonoBehaviour
{
  private static Singleton m_instance;

  public void Awake()
  {
    if (m_instance)
    {
      Object.DestroyImmediate(gameObject);
    }
    else
    {
      DontDestroyOnLoad(gameObject);
      m_instance = this;
    }
  }
}
