using UnityEngine;

// The shaders that code makes materials with, kept in Resources/Shaders.
public class Shaders : ScriptableObject
{
   private static Shaders instance;

   [SerializeField]
   private Shader uiShaderLerpColor;

   public static Shaders Instance
   {
      get
      {
         if (instance == null)
         {
            instance = Resources.Load<Shaders>("Shaders");
         }
         return instance;
      }
   }

   public Shader UIShaderLerpColor
   {
      get { return uiShaderLerpColor; }
   }
}
