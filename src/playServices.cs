using UnityEngine;

//CLASSE PER LA CLASSIFICA DEL GIOCO
public class playServices : MonoBehaviour
{
    public string leaderboard = "classifica";   //classifica del gioco
    public int bestScore;                       //miglior punteggio inviato

    void Start()
    {
        WriteUpdatedScore(false);
    }

    //invia il punteggio alla classifica
    public void postScore(int score)
    {
        if (score > bestScore)
            bestScore = score;
        Social.ReportScore(score, leaderboard, success => Debug.Log("Punteggio inviato: " + success));
    }

    //true salva il miglior punteggio, false lo legge
    public void WriteUpdatedScore(bool write)
    {
        if (write)
        {
            PlayerPrefs.SetInt("bestScore", bestScore);
            PlayerPrefs.Save();
        }
        else
            bestScore = PlayerPrefs.GetInt("bestScore");
    }
}
