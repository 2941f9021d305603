using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The match's prefabs: the balls PhotonNetwork instantiates by name ("Player", the name GameController's
    /// PlayerPrefab carries, and the master's "AI"), and those the scene's components hold (the tile with its
    /// TileController, the pickups' generator and the pickup, tag "Pick Up", the fireworks effect, the off-screen
    /// arrow). A ball: PhotonView, its ParticipantBase (PlayerMove or AIController) and PhotonViewEventListener on
    /// the root; the model (PlayerModelController, a sphere collider; the player's with a kinematic Rigidbody, so
    /// touching a pickup's trigger reaches OnTriggerEnter), the skin, the name, the crown.
    /// </summary>
    public static class ArvinPrefabs
    {
        public const string Player = "Player", AI = "AI", Tile = "Tile", PickUps = "PickUps", PickUp = "PickUp",
            Fireworks = "FireworksEffect", BallArrow = "BallArrow";

        public static void Register()
        {
            Builders.RegisterPrefab(Player, () => Ball(Player, true));
            Builders.RegisterPrefab(AI, () => Ball(AI, false));
            Builders.RegisterPrefab(Tile, () =>
            {
                var go = new GameObject(Tile);
                go.AddComponent<TileController>().tileRenderer = go.AddComponent<MeshRenderer>();
                return Placeholders.Fill(go);
            });
            Builders.RegisterPrefab(PickUps, () =>
            {
                var go = new GameObject(PickUps);
                go.AddComponent<PickUpsGenerator>().pickUpPrefab = Builders.Prefab(PickUp).transform;
                return go;
            });
            Builders.RegisterPrefab(PickUp, () =>
            {
                var go = new GameObject(PickUp);
                go.tag = "Pick Up";
                go.AddComponent<MeshRenderer>();
                go.AddComponent<SphereCollider>().isTrigger = true;
                var pickUp = go.AddComponent<PickUpController>();
                pickUp.HighlightUI = ArvinScene.Hidden(go, "HighlightUI");
                return Placeholders.Fill(go);
            });
            Builders.RegisterPrefab(Fireworks, () =>
            {
                var go = new GameObject(Fireworks);
                go.AddComponent<ParticleSystem>();
                return go;
            });
            Builders.RegisterPrefab(BallArrow, () =>
            {
                var go = new GameObject(BallArrow);
                go.AddComponent<RectTransform>();
                ArvinScene.Obj("ArrowImage", go).AddComponent<Image>();
                ArvinScene.Obj("CrownImage", go).AddComponent<Image>();
                return go;
            });
        }

        static GameObject Ball(string name, bool player)
        {
            var go = new GameObject(name);
            go.AddComponent<PhotonView>();
            ParticipantBase ball = player ? (ParticipantBase)go.AddComponent<PlayerMove>() : go.AddComponent<AIController>();
            go.AddComponent(typeof(ParticipantBase).Assembly.GetType("JumpBall.Master.PhotonViewEventListener"));
            ball.aus = go.AddComponent<AudioSource>();

            var model = ArvinScene.Obj("Model", go);
            model.AddComponent<PlayerModelController>();
            ball.Renderer = model.AddComponent<MeshRenderer>();
            model.AddComponent<SphereCollider>();
            if (player)
            {
                var body = model.AddComponent<Rigidbody>();
                body.isKinematic = true;
                body.useGravity = false;
            }
            ArvinScene.Obj("Skin", model).AddComponent<PlayerSkinModelController>();
            ball.mModel = model;
            ball.NameText = ArvinScene.Label(go, "NameText");
            ball.crownModel = ArvinScene.Hidden(go, "Crown");
            ball.crownAnimator = ball.crownModel.AddComponent<Animator>();
            return Placeholders.Fill(go);
        }
    }
}
