using UnityEngine;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// A connect token with any other version is refused.
    /// </summary>
    public static string version = "1.0";      //Версия сборки, которую передают клиенты
}
