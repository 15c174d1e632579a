using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades between a list of proveded background textures
/// </summary>
public class BackgroundSwapperRandom : MonoBehaviour 
{
    public Sprite[] sprites = new Sprite[0];
   

    public Image image1;
    public Image image2;

    public Image wideImage1;
    public Image wideImage2;

    public GameObject wideRoot;

    private int choosenImage1;
    private int choosenImage2 = -1;
    private bool fadingTo2 = true;
    public float solidTimer;
    public float timeToFade = .5f;
    private float timer;

    private void OnEnable()
    {
        // Wider than 16:9 switches to the wide image pair; the wide images then stand in for
        // image1 and image2 for the rest of the component's life.
        float aspectRatio = (float)Screen.width / Screen.height;
        bool wide = aspectRatio > 16.0f / 9.0f;
        image1.gameObject.SetActive(!wide);
        image2.gameObject.SetActive(!wide);
        wideImage1.gameObject.SetActive(wide);
        wideImage2.gameObject.SetActive(wide);
        wideRoot.SetActive(wide);
        if(wide)
        {
            image1 =wideImage1;
            image2 = wideImage2;
        }
        //Setup initial images
        changeImage(2);
        image1.sprite = sprites[choosenImage2];
        image2.sprite = sprites[choosenImage2];
        fadingTo2 = true;
        image2.CrossFadeAlpha(1.0f, 0.0f, false);
    }

    void Update()
    {
        timer += Time.deltaTime;

        // The second test always implies the first, so one swap happens every solidTimer plus
        // timeToFade plus one second; with solidTimer 3 and timeToFade 0.5 that is every 4.5
        // seconds.
        if(timer >= solidTimer && timer >= (timeToFade + solidTimer + 1.0f))
        {

            if(fadingTo2)
            {
                //Set image1 to be the new top layer image, will help later when tapping to skip
                image1.sprite = image2.sprite;
                image1.CrossFadeAlpha(1.0f,0.0f, false);
                image2.CrossFadeAlpha(0.0f, 0.0f, false);

                //Change the image to be a brand new one to create an infinite random loop
                changeImage(2);
                image2.sprite = sprites[choosenImage2];

                //Fade image 2 in
                image2.CrossFadeAlpha(1.0f, timeToFade, false);

            }
            else
            {
                //Set image1 to be the new top layer image, will help later when tapping to skip
                image1.sprite = image2.sprite;
                image1.CrossFadeAlpha(1.0f,0.0f, false);
                image2.CrossFadeAlpha(0.0f, 0.0f, false);

                //Change the image to be a brand new one to create an infinite random loop
                changeImage(1);
                image2.sprite = sprites[choosenImage1];

                //Fade image 2 in
                image2.CrossFadeAlpha(1.0f, timeToFade, false);

            }
            // Alternating which index is refreshed keeps two recent picks, so the next image
            // differs from both the current and the previous one.
            fadingTo2 = !fadingTo2;
            timer = 0.0f;
        }
    }

    /// <summary>
    /// With three or more sprites the new index differs from both recent picks; with two or fewer
    /// any index may be chosen.
    /// </summary>
    private void changeImage(int currentImage)
    {
        int randomImage = -1;

        //Set new random image
        if(currentImage == 1)
        {
            while(randomImage == -1 || (sprites.Length > 2 && (randomImage == choosenImage1 || randomImage == choosenImage2)))
                randomImage = Random.Range(0, sprites.Length);
            choosenImage1 = randomImage;
        }
        else
        {
            while(randomImage == -1 || (sprites.Length > 2 && (randomImage == choosenImage1 || randomImage == choosenImage2)))
                randomImage = Random.Range(0, sprites.Length);
            choosenImage2= randomImage;
        }
    }
}
