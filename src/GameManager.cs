/*
 * Runs one session of a brick-breaking game. It waits until the sibling SaveLoad component reports
 * its data loaded, then builds either a fixed level prefab or eight randomly coloured brick lines
 * under the pressa object. Every frame it checks lives, power-up timers, the remaining brick count
 * and, in endless mode, a 20-second timer that lowers the lines and adds a new one. The public
 * methods reset or advance the round, spend money or bonus charges, and save; they share score,
 * life, money, bonus counts and ball count with Update and OnGUI. SaveGame copies level, bonus and
 * money into SaveLoad before writing, and each reset path calls SaveGame and then LoadGameData in
 * that order.
 */
using UnityEngine;
using UnityEngine.UI;

//CLASSE PER LA GESTIONE DEL GIOCO
public class GameManager : MonoBehaviour
{
    public GameObject levelCompletedPref;       //prefab che si mostra quando si supera il livello
    public int score;                           //salva il punteggio del giocatore
    /// <summary>
    /// Update treats any value of zero or less as game over; every reset path sets it back to 1.
    /// </summary>
    public int life = 1;                           //vite
    /// <summary>
    /// Raised by doubleBall for each copy and set back to 1 whenever a fresh ball is spawned;
    /// nothing here lowers it.
    /// </summary>
    public int ingameBall = 1;                  //numero di palle in gioco
    public bool canPlay = true;                 //il gioco inizia
    public GameObject ballPref;                 //palla in gioco
    public Text scoreLBL;                       //è il punteggio in gioco
    public Text lifeLBL;                        //mostra il numero di vite
    public Text myMoney;                        //mostra i soldi del giocatore
    public float money;
    private eventGesture EG;                    //script custom che gestisce gli eventi che accadono in scena
    public int playLevel;                       //salva il livello
    public GameObject[] levelPrefabs;           //salva tutti i pref di livelli
    public float sounds = 1;                    //salva il livello suoni
    public float music = 0.5f;                  //salva il livello musica
    public bool specialBall;                    //se va attivato il potenziamento
    public bool paddleGrowth;                   //se va attivato il potenziamento
    public Sprite[] ballSprites;                //sprite di palle diverse
    /// <summary>
    /// Absolute Time.time value in seconds; while it is at or below the current time, Update
    /// restores every ball's default sprite each frame, which happens from the start because it
    /// defaults to 0.
    /// </summary>
    public float specialBallTimer;              //timer di permanenza potenziamneto palla
    public float paddleGrowthTimer;             //timer di permanenza potenziamneto paddle
    /// <summary>
    /// Index 0 is freeze, 1 is double ball and 2 is special ball, as used by the bonus methods;
    /// OnGUI reads all three, so the array needs at least three entries.
    /// </summary>
    public int[] bonus;                         //libreria che salva i bonus di gioco
    public Text freezLbl;                       //mostra il numero di bonus
    public Text doubleballLbl;                  //mostra il numero di bonus
    public Text bonusballNLbl;                  //mostra il numero di bonus
    /// <summary>
    /// Makes the loading block in Update run once, on the first frame where SaveLoad reports
    /// loaded.
    /// </summary>
    private bool loadedData;
    /// <summary>
    /// Update completes the level once this reaches zero outside endless mode.
    /// </summary>
    public int inGameBricks;                     //salva il numero di mattoncini nel livello in corso
    /// <summary>
    /// Parent of the level or line objects; reset paths move it back to y 5.9 and give its Pressa
    /// component a new timer.
    /// </summary>
    public GameObject pressa;
    public GameObject[] levelsPrefabs;
    //-----ENDLESS-MODE------>
    public bool endlessMode;
    public GameObject linePref;
    public Color[] endlessColors;
    /// <summary>
    /// Absolute Time.time at which endless mode next lowers the lines.
    /// </summary>
    private float endlessTimer;
    //PlayerServices
    playServices PS;


    //PRIMA FUNZIONE CHIAMATA
    void Start()
    {
        PS = GetComponent<playServices>();
        EG = this.GetComponent<eventGesture>();
        // PlayerPrefs.GetInt returns 0 when the key is absent, so a fresh install starts at the
        // first level prefab.
        this.playLevel = PlayerPrefs.GetInt("aa");
        if (endlessMode)
        {
            this.endlessTimer = Time.time + 20f;
        }
    }

    //FUNZIONE RICHIAMATA OGNI FRAME
    void Update()
    {
        //carica i dati del gioco
        if (!this.loadedData)
            if (GetComponent<SaveLoad>().loaded)
            {
                // Arrays are reference types, so this shares SaveLoad's array and the bonus
                // methods' decrements change it too.
                bonus = GetComponent<SaveLoad>().bonusCount;
                money = GetComponent<SaveLoad>().money;
                if (!endlessMode)
                {
                    // playLevel must be a valid index into levelsPrefabs here, or this throws.
                    GameObject level = Instantiate(levelsPrefabs[playLevel], new Vector3(0, -1, 0), Quaternion.identity);
                    // With worldPositionStays false, the (0, -1, 0) spawn position becomes the
                    // level's local position under pressa, so it moves with pressa.
                    level.transform.SetParent(pressa.transform, false);
                    sounds = GetComponent<SaveLoad>().sounds;
                    music = GetComponent<SaveLoad>().music;
                    //carica i dati
                    this.loadedData = true;
                    // Counts every brick-tagged object in the scene, which at this point is only
                    // the freshly built level.
                    GameObject[] bricks = GameObject.FindGameObjectsWithTag("brick");
                    inGameBricks = bricks.Length;
                }
                else
                {
                    // Eight lines at local y -1, -1.3 ... down to -3.1 for i = 7, spaced 0.3
                    // apart.
                    for (int i = 0; i < 8; i++)
                    {
                        GameObject level = Instantiate(linePref, new Vector3(0, -1 - 0.3f * i, 0), Quaternion.identity);  //Carica il livello
                        level.transform.SetParent(pressa.transform, false);
                        // Later lookups use FindGameObjectsWithTag("linePref"), so the prefab's
                        // tag, not this name, is what makes lines findable.
                        level.name = "linePref";
                        for (int j = 0; j < level.transform.childCount; j++)
                        {
                            // Random.Range with int arguments excludes the maximum, so every
                            // colour index from 0 to Length - 1 can be picked.
                            level.transform.GetChild(j).GetComponent<SpriteRenderer>().color = endlessColors[Random.Range(0, endlessColors.Length)];
                        }
                    }
                    sounds = GetComponent<SaveLoad>().sounds;
                    music = GetComponent<SaveLoad>().music;
                    this.loadedData = true;
                }
                GetComponent<AudioSource>().volume = music;
            }

        //se è finita la vita attiva la fine gioco
        if (life <= 0 && !EG.GoverPanel.activeSelf)
        {
            // The panel's active state works as a latch, so the score is posted once per game over
            // and not on every frame.
            EG.GoverPanel.SetActive(true);
            canPlay = false;
            PS.postScore(score);
            PS.WriteUpdatedScore(true);
        }

        //attiva il potenziamento palla
        if (this.specialBall)
        {
            // Trigger colliders raise trigger events instead of physical collisions, so while the
            // power-up is on the ball passes through bricks; the state is reapplied every frame,
            // so newly spawned bricks follow it too.
            GameObject[] bricks = GameObject.FindGameObjectsWithTag("brick");
            foreach (GameObject brick in bricks)
            {
                if (brick.GetComponent<BoxCollider2D>())
                {
                    brick.GetComponent<BoxCollider2D>().isTrigger = true;
                }
            }
        }
        else
        {
            GameObject[] bricks = GameObject.FindGameObjectsWithTag("brick");
            foreach (GameObject brick in bricks)
            {
                if (brick.GetComponent<BoxCollider2D>())
                {
                    brick.GetComponent<BoxCollider2D>().isTrigger = false;
                }
            }
        }

        // The sprite reset runs every frame after expiry, not only once.
        if (this.specialBallTimer <= Time.time)
        {
            specialBall = false;
            GameObject[] balls = GameObject.FindGameObjectsWithTag("ball");
            foreach (GameObject ball in balls)
            {
                ball.GetComponent<SpriteRenderer>().sprite = ballSprites[0];
            }
        }

        //attiva il potenziamento del paddle
        if (this.paddleGrowthTimer <= Time.time && paddleGrowth)
        {
            // Restores the normal paddle size and needs an object named Paddle in the scene;
            // growing it happens elsewhere.
            GameObject.Find("Paddle").transform.localScale = new Vector3(0.4f, 0.3f, 1f);
            paddleGrowth = false;
        }

        //se vengono disintegrati tutti i mattoncini viene mostrato il prefab di win per salvare i dati
        if (this.inGameBricks <= 0 && canPlay && !endlessMode)
        {
            // Clearing canPlay first keeps levelCompleted from running again on the next frame
            // while inGameBricks is still zero.
            canPlay = false;
            this.levelCompleted();
        }

        if (endlessMode && this.endlessTimer <= Time.time)
        {
            // Resetting from Time.time rather than adding 20 keeps the shifts from bunching up
            // after a stall.
            this.endlessTimer = Time.time + 20f;
            GameObject[] lines = GameObject.FindGameObjectsWithTag("linePref");
            foreach (GameObject item in lines)
            {
                item.transform.position = new Vector3(0, item.transform.position.y - 0.3f, 0);
                if (item.transform.childCount <= 0)
                {
                    // Destroy is deferred to the end of the frame, so the depth check below still
                    // runs on a destroyed line.
                    Destroy(item);
                }
                // A line whose local y has gone below -8 ends the game; Update then opens the
                // game-over panel on the next frame.
                if (item.transform.localPosition.y < -8)
                {
                    this.life = 0;
                    Debug.Log("Rilevato -8");
                }
                
            }
            // The new line enters at local y -1, the top slot the others have just moved out of.
            GameObject level = Instantiate(linePref, new Vector3(0, -1, 0), Quaternion.identity);
            level.transform.SetParent(pressa.transform, false);
            level.name = "linePref";
            for (int j = 0; j < level.transform.childCount; j++)
            {
                level.transform.GetChild(j).GetComponent<SpriteRenderer>().color = endlessColors[Random.Range(0, endlessColors.Length)];
            }
        }
    }

    //funzione per mostrare text
    void OnGUI()
    {
        // OnGUI can run several times per frame, so these labels always show the latest values.
        myMoney.text = "" + this.money;
        scoreLBL.text = "SCORE: " + this.score;
        lifeLBL.text = "x" + this.life;
        freezLbl.text = "" + bonus[0];
        doubleballLbl.text = "" + bonus[1];
        bonusballNLbl.text = "" + bonus[2];
    }

    //respawn
    public void Respawn()
    {
        // With fewer than 50 money nothing happens and the game-over panel stays open.
        if (money >= 50)
        {
            //riduci i punti
            this.money -= 50;
            // Saving after the deduction and then reloading keeps SaveLoad's stored money in step
            // with the charge.
            SaveGame();
            GetComponent<SaveLoad>().LoadGameData();
            if (!endlessMode)
            {
                pressa.transform.position = new Vector3(0, 5.9f, 0);
                // Gives the wall 120 seconds before its Pressa timer is due again.
                pressa.GetComponent<Pressa>().timer = Time.time + 120f;
            }
            else
            {
                // Old lines are only destroyed at the end of the frame, so they exist alongside
                // the eight new lines until then.
                GameObject[] lines = GameObject.FindGameObjectsWithTag("linePref");
                foreach (GameObject item in lines)
                {
                    Destroy(item);
                }
                for (int i = 0; i < 8; i++)
                {
                    GameObject level = Instantiate(linePref, new Vector3(0, -1 - 0.3f * i, 0), Quaternion.identity);  //Carica il livello
                    level.transform.SetParent(pressa.transform, false);
                    level.name = "linePref";
                    for (int j = 0; j < level.transform.childCount; j++)
                    {
                        level.transform.GetChild(j).GetComponent<SpriteRenderer>().color = endlessColors[Random.Range(0, endlessColors.Length)];
                    }
                }
                this.endlessTimer = Time.time + 20f;
            }
            GameObject[] allBalls = GameObject.FindGameObjectsWithTag("ball");
            foreach (GameObject item in allBalls) //distrugge tutte le palle
            {
                Destroy(item);
            }


            //attiva tutti gli oggetti e crea una palla iniziale
            levelCompletedPref.SetActive(false);
            // Any extra balls from doubleBall are gone, so the count starts again at one.
            ingameBall = 1;
            GameObject tempBall = Instantiate(ballPref, new Vector3(0f, -3.15f, 0), Quaternion.identity);
            // The new ball is named "Ball" for doubleBall's Find, and starts not in play.
            tempBall.name = "Ball";
            tempBall.GetComponent<BallScript>().ballInPlay = false;

            //TUTTE LE VARIABILI OBBLIGATORIE
            this.life = 1;
            specialBall = false;
            canPlay = true;

            EG.GoverPanel.SetActive(false);
        }
    }

    //funzione che salva il gioco
    public void SaveGame()
    {
        // Copies the current state into SaveLoad first, because SaveGameData writes what SaveLoad
        // holds.
        GetComponent<SaveLoad>().nowLevel = this.playLevel;
        GetComponent<SaveLoad>().bonusCount = bonus;
        GetComponent<SaveLoad>().money = this.money;
        GetComponent<SaveLoad>().SaveGameData();
        PS.WriteUpdatedScore(true);
    }

    //funzione che cambia il livello
    public void switchLevel()
    {
        // The index is raised before use, so playLevel + 1 must be a valid index into
        // levelPrefabs; this copy is not parented to pressa.
        playLevel++;
        GameManager.Instantiate(levelPrefabs[playLevel], levelPrefabs[playLevel].transform.position, Quaternion.identity);
    }

    //potenziamento del gioco
    //congela il muro
    public void freezeWall()
    {
        // With no charges left the call does nothing.
        if (bonus[0] > 0)
        {
            bonus[0]--;
            if (!endlessMode)
            {
                // With bonusLevel[0] = 2 the wall waits 30 + 6 * 2 = 42 seconds from now; endless
                // mode instead adds the same amount to the existing timer.
                GameObject.Find("Pressa").GetComponent<Pressa>().timer = Time.time + 30 + 6 * GetComponent<SaveLoad>().bonusLevel[0];
            }
            else
            {
                this.endlessTimer += 30 + 6 * GetComponent<SaveLoad>().bonusLevel[0];
            }
        }
    }

    //potenziamento speciale della palla
    public void activateSpecialBall()
    {
        if (bonus[2] > 0)
        {
            bonus[2]--;
            specialBall = true;
            // With bonusLevel[2] = 3 the power-up lasts 8 + 3 * 2 = 14 seconds.
            specialBallTimer = Time.time + 8 + GetComponent<SaveLoad>().bonusLevel[2] * 2;
            GameObject[] balls = GameObject.FindGameObjectsWithTag("ball");
            foreach (GameObject ball in balls)
            {
                ball.GetComponent<SpriteRenderer>().sprite = ballSprites[1];
            }
        }
    }

    //aumenta le palle moltiklicandole
    public void doubleBall()
    {
        if (bonus[1] > 0)
        {
            bonus[1]--;
            // Spawns bonusLevel[1] + 1 copies, so at bonus level 2 three new balls appear.
            for (int n = 0; n < GetComponent<SaveLoad>().bonusLevel[1] + 1; n++)
            {
                // Copies whichever object named Ball is found first, so at least one ball must
                // exist; each copy also gets that name and can be the next source.
                GameObject copyBall = GameObject.Find("Ball");
                GameObject thisBall = Instantiate(copyBall, copyBall.transform.position, Quaternion.identity);
                thisBall.transform.name = "Ball";
                // Detached from any parent so the copy moves on its own.
                thisBall.transform.parent = null;
                thisBall.GetComponent<BallScript>().ballInPlay = true;
                thisBall.GetComponent<Rigidbody2D>().isKinematic = false;
                // Equal x and y components send each copy diagonally up and to the right, starting
                // from the source ball's position.
                thisBall.GetComponent<Rigidbody2D>().AddForce(new Vector3(thisBall.GetComponent<BallScript>().ballInitialVelocity,
                                                                               thisBall.GetComponent<BallScript>().ballInitialVelocity,
                                                                               0));
                ingameBall++;
            }
        }
    }

    //funzione chiamata quando viene completato il livello
    public void levelCompleted()
    {
        // The level index is raised before saving, so the stored level is the next one to play.
        playLevel++;
        levelCompletedPref.SetActive(true);
        // Each cleared level pays 5 money.
        this.money += 5;
        GetComponent<SaveLoad>().nowLevel = this.playLevel;
        SaveGame();
        GetComponent<SaveLoad>().LoadGameData();
        pressa.transform.position = new Vector3(0, 5.9f, 0);
        this.life = 1;
        specialBall = false;
        pressa.GetComponent<Pressa>().timer = Time.time + 120f;
        //quando il gioco viene superato eliminare le palle in gioco
        GameObject[] allBalls = GameObject.FindGameObjectsWithTag("ball");
        foreach (GameObject item in allBalls)
        {
            Destroy(item);
        }
        PS.postScore(this.score);
    }

    //funzione che ripristina il livello
    public void restartLevel()
    {
        levelCompletedPref.SetActive(false);
        EG.GoverPanel.SetActive(false);
        if (!endlessMode)
        {
            pressa.transform.position = new Vector3(0, 5.9f, 0);
            pressa.GetComponent<Pressa>().timer = Time.time + 120f;
            //i vecchi mattoncini spariscono a fine frame: si trovano ancora e non si contano
            GameObject[] oldBricks = GameObject.FindGameObjectsWithTag("brick");
            foreach (GameObject item in oldBricks)
            {
                Destroy(item);
            }
            GameObject level = Instantiate(levelsPrefabs[playLevel], new Vector3(0, -1, 0), Quaternion.identity);
            level.transform.SetParent(pressa.transform, false);
            GameObject[] bricks = GameObject.FindGameObjectsWithTag("brick");
            // Example: with 20 old bricks and a 20-brick level, 40 are found and 40 - 20 = 20 are
            // counted.
            inGameBricks = bricks.Length - oldBricks.Length;
        }
        else
        {
            GameObject[] lines = GameObject.FindGameObjectsWithTag("linePref");
            foreach (GameObject item in lines)
            {
                Destroy(item);
            }
            for (int i = 0; i < 8; i++)
            {
                GameObject level = Instantiate(linePref, new Vector3(0, -1 - 0.3f * i, 0), Quaternion.identity);  //Carica il livello
                level.transform.SetParent(pressa.transform, false);
                level.name = "linePref";
                for (int j = 0; j < level.transform.childCount; j++)
                {
                    level.transform.GetChild(j).GetComponent<SpriteRenderer>().color = endlessColors[Random.Range(0, endlessColors.Length)];
                }
            }
            this.endlessTimer = Time.time + 20f;
        }
        // Runs after the level rebuild so the saved and reloaded data match the restarted round.
        SaveGame();
        GetComponent<SaveLoad>().LoadGameData();
        GameObject[] allBalls = GameObject.FindGameObjectsWithTag("ball");
        foreach (GameObject item in allBalls)
        {
            Destroy(item);
        }
        this.life = 1;
        specialBall = false;
        levelCompletedPref.SetActive(false);
        ingameBall = 1;
        GameObject tempBall = Instantiate(ballPref, new Vector3(0f, -3.15f, 0), Quaternion.identity);
        tempBall.name = "Ball";
        tempBall.GetComponent<BallScript>().ballInPlay = false;
        canPlay = true;
        PS.postScore(score);
    }

    //funzione che fa giocare il prossimo livello
    public void nextLevel()
    {
        // playLevel was already raised by levelCompleted, so once it equals the prefab count there
        // is no next level and the game saves and returns to the main menu.
        if (this.levelsPrefabs.Length > playLevel)
        {
            SaveGame();
            levelCompletedPref.SetActive(false);
            ingameBall = 1;
            GameObject tempBall = Instantiate(ballPref, new Vector3(0f, -3.15f, 0), Quaternion.identity);
            tempBall.name = "Ball";
            tempBall.GetComponent<BallScript>().ballInPlay = false;
            // Unlike restartLevel, no brick cleanup runs first, so the count below covers every
            // brick-tagged object still in the scene.
            GameObject buildPrefab = Instantiate(levelsPrefabs[playLevel], new Vector3(0, -1, 0), Quaternion.identity);
            buildPrefab.transform.SetParent(pressa.transform, false);
            GameObject[] bricks = GameObject.FindGameObjectsWithTag("brick");
            inGameBricks = bricks.Length;
            canPlay = true;
        }
        else
        {
            SaveGame();
            EG.goToScene("mainMenu");
        }
    }
}
