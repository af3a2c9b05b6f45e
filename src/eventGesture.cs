using UnityEngine;
using UnityEngine.SceneManagement;

//CLASSE PER GLI EVENTI DELLA SCENA
public class eventGesture : MonoBehaviour
{
    public GameObject GoverPanel;               //pannello di fine gioco

    //carica la scena
    public void goToScene(string name)
    {
        SceneManager.LoadScene(name);
    }
}
