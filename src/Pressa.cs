using UnityEngine;

//CLASSE DELLA PRESSA CHE PORTA I MATTONCINI VERSO IL PADDLE
public class Pressa : MonoBehaviour
{
    public float timer;                         //tempo della prossima discesa

    void Start()
    {
        timer = Time.time + 120f;
    }

    //scende di un passo ogni 20 secondi
    void Update()
    {
        if (timer <= Time.time)
        {
            transform.position = transform.position - new Vector3(0, 0.3f, 0);
            timer = Time.time + 20f;
        }
    }
}
