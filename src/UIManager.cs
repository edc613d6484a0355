/*
 * Runs the match HUD as one persistent instance: it fills two players' heart rows from child
 * Images, tints layer tip images with config colors, and toggles a pause panel that also shows the
 * result. UpdateHeart indexes lists that Start builds, so it needs Start to have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class UILayerTips
{
    public Image layerImage;
    public int layerIndex;
}

public class UIManager : MonoBehaviour
{

    [SerializeField]
    public List<UILayerTips> layerTips = new List<UILayerTips>();

    public Transform pauseInterface;
    public bool isPaused;

    private static UIManager _instance;
    public static UIManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public TMP_Text resultText;
    public Transform player_0_HealthRoot;
    public Transform player_1_HealthRoot;
    private List<Image> player_0_Health = new List<Image>();
    private List<Image> player_1_Health = new List<Image>();

    public Sprite hasHeartSpite;
    public Sprite noHeartSpite;

    public Button pause;
    
    /// <summary>
    /// The first instance becomes the shared one and survives scene loads, and any later copy
    /// destroys its own object.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else if (_instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    private void Start()
    {
        _InitHealth();
        _InitLayerTips();
    }

    private void Update()
    {   

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape invokes the button's listeners, so it behaves like a click.
            pause.onClick.Invoke();
        }

    }

    private void _InitLayerTips()
    {
        foreach(var layerTip in layerTips)
        {
            layerTip.layerImage.color = GameConfig.ConfigInst.GetColorByLayer(layerTip.layerIndex);
        }
    }
    
    private void _InitHealth()
    {
        // Player 0's child count bounds the loop for both roots, and heart i in each list is child
        // i of its root.
        int childCount = player_0_HealthRoot.childCount;
        for (int i = 0; i < childCount; i++)
        {
            player_0_Health.Add(player_0_HealthRoot.GetChild(i).GetComponent<Image>());
            _ChangeHeartState(player_0_Health[i], true);

            player_1_Health.Add(player_1_HealthRoot.GetChild(i).GetComponent<Image>());
            _ChangeHeartState(player_1_Health[i], true);
        }
    }
    
    private void _ChangeHeartState(Image heartImage, bool hasHeart)
    {
        heartImage.sprite = hasHeart ? hasHeartSpite : noHeartSpite;
    }

    public void UpdateHeart(PlayerRef player)
    {
        int curHealth = player.Health;
        
        // Only an object named exactly "Player0" selects the first list; any other name uses
        // player 1's hearts.
        List<Image> images = player.gameObject.name == "Player0" ? player_0_Health : player_1_Health;
        // With Health 2 and maxHealth 3, hearts 0 and 1 show full and heart 2 shows empty.
        for (int i = 0; i < player.maxHealth; i++)
        {
            _ChangeHeartState(images[i], i < curHealth);
        }
    }

    public void ShowResult(string loserName)
    {
        pauseInterface.gameObject.SetActive(true);
        resultText.gameObject.SetActive(true);
        
        // A loser named "Player0" is shown as "Player1", and any other name as "Player2".
        string loserLabel = loserName == "Player0" ? "Player1" : "Player2";
        resultText.text = loserLabel + " Lose!";
    }

    public void PauseEvent()
    {
        if (!isPaused)
        {
            pauseInterface.gameObject.SetActive(true);
            isPaused = true;
            // A time scale of 0 halts time-scaled updates such as physics until resuming sets it
            // back to 1.
            Time.timeScale = 0;
        }
        else
        {
            pauseInterface.gameObject.SetActive(false);
            isPaused = false;
            Time.timeScale = 1;
        }
    }

    public void ExitGame()
    {
        Application.Quit();
    }

}
