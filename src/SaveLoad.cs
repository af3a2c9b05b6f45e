using UnityEngine;

//CLASSE PER SALVARE E CARICARE I DATI DEL GIOCO
public class SaveLoad : MonoBehaviour
{
    public bool loaded;                         //i dati sono stati caricati
    public int nowLevel;                        //livello salvato
    public float money;                         //soldi del giocatore
    public float sounds = 1;                    //livello suoni
    public float music = 0.5f;                  //livello musica
    public int[] bonusCount = new int[3];       //bonus: 0 congela, 1 doppia palla, 2 palla speciale
    public int[] bonusLevel = new int[3];       //livello di potenziamento dei bonus

    //carica i dati prima del primo Update del GameManager
    void Start()
    {
        // Saved values overwrite whatever was set on these fields before the first frame.
        LoadGameData();
    }

    //legge i dati salvati
    public void LoadGameData()
    {
        nowLevel = PlayerPrefs.GetInt("aa");
        money = PlayerPrefs.GetFloat("money");
        // Defaults match the field initialisers, so an empty store keeps sounds 1 and music 0.5.
        sounds = PlayerPrefs.GetFloat("sounds", 1);
        music = PlayerPrefs.GetFloat("music", 0.5f);
        // Both arrays must keep at least three entries; the loops read and write indexes 0 to 2.
        for (int i = 0; i < 3; i++)
        {
            bonusCount[i] = PlayerPrefs.GetInt("bonus" + i);
            bonusLevel[i] = PlayerPrefs.GetInt("bonusLevel" + i);
        }
        loaded = true;
    }

    //salva i dati
    public void SaveGameData()
    {
        PlayerPrefs.SetInt("aa", nowLevel);
        PlayerPrefs.SetFloat("money", money);
        PlayerPrefs.SetFloat("sounds", sounds);
        PlayerPrefs.SetFloat("music", music);
        for (int i = 0; i < 3; i++)
        {
            PlayerPrefs.SetInt("bonus" + i, bonusCount[i]);
            PlayerPrefs.SetInt("bonusLevel" + i, bonusLevel[i]);
        }
        PlayerPrefs.Save();
    }
}
