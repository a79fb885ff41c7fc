/*
 * Turns a character rig into a tracking-driven avatar. SetupAvatar runs against a source
 * AvatarSkeleton: it rebuilds the scene's head IK target pair, maps bones, rebuilds a BoneRelaxer
 * by bone name and rebinds skinned mesh renderers by name. EnableBodyTracking needs
 * SetAvatarTrackerManager to have run first. It hands the tracker manager's pose and hand
 * providers to the Avatar, turns off lip sync and, optionally, the blinker, and adds face-tracking
 * blendshape components built from _trackerData. IsBodyTrackerEnabled is set only at the end of
 * that sequence, and SetFaceTrackingState does nothing until it is true.
 */
using SolriBex.Studio;
using Cysharp.Threading.Tasks;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using MintzuWorks;
using RootMotion.FinalIK;
using System.Collections.Generic;
using Tracking4All;
using UnityEngine;
using uLipSync;
using Loyalty;
using Avatar = Tracking4All.Avatar;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Dojo
{
    /// <summary>
    /// Avatar is required on the same object because SetupAvatar re-reads it with GetComponent and
    /// EnableBodyTracking feeds it providers.
    /// </summary>
    [RequireComponent(typeof(Avatar))]
    public class CharacterTracker : MonoBehaviour
    {
        /// <summary>
        /// Set true only as the last step of EnableBodyTracking; SetFaceTrackingState returns early
        /// while it is false, so face tracking cannot be toggled before setup has finished.
        /// </summary>
        public bool IsBodyTrackerEnabled { get; set; } = false;

        /// <summary>
        /// Selects the Cubism model path in SetupBlendshapeForFaceTracking instead of the
        /// SkinnedMeshRenderer path.
        /// </summary>
        [SerializeField] private bool _isLive2D;
        /// <summary>
        /// Supplies every bone path used with transform.Find and the use flags that switch features
        /// on in EnableBodyTracking. The paths are relative to this object, so a wrong path makes
        /// Find return null and the following .transform access throws.
        /// </summary>
        [SerializeField] private CharacterTrackerData _trackerData;
        /// <summary>
        /// Kept index-aligned with _trackerData.blendshapeModelTrackings, so renderer i is
        /// configured from entry i.
        /// </summary>
        [SerializeField] private List<SkinnedMeshRenderer> _skinnedMeshRenderers = new();
        public List<SkinnedMeshRenderer> SkinnedMeshRenderers => _skinnedMeshRenderers;

        [SerializeField] private Avatar _avatar;
        /// <summary>
        /// Reparented under _pivotBody when that is set, and activated by EnableBodyTracking only
        /// when useHandIK is on.
        /// </summary>
        [SerializeField] private GameObject _handIK;
        [SerializeField] private GameObject _pivotBody;
        [SerializeField] private TransferTargetTransform _headIK;
        public TransferTargetTransform HeadIK => _headIK;

        /// <summary>
        /// Injected through SetAvatarTrackerManager; EnableBodyTracking, its setup helpers and
        /// GetCameraSetting dereference it without a null check.
        /// </summary>
        private AvatarTrackerManager _avatarTrackerManager;

        private FullBodyBipedIK _fullBodyBipedIK;
        private AvatarHandSolver _avatarHandSolver;
        private AvatarOffsetManager _avatarOffsetManager;
        private BlendshapeForFaceTracking[] _blendshapeForFaceTrackings;
        private AvatarReff _avatarReff;

        private CharacterEntity _charEntity;

        private FBBIKHeadEffector _fBBIKHeadEffector;

        /// <summary>
        /// Only one blinker is switched off. CharacterBlink is used when present; when it is
        /// missing, the first CubismAutoEyeBlinkInput in the scene is looked up lazily.
        /// </summary>
        private CharacterBlink _characterBlink;
        private CubismAutoEyeBlinkInput _cubismAutoEyeBlinkInput;
        private uLipSync.uLipSync _uLipSync;

        private bool _isAnim = true;
        /// <summary>
        /// The TransferTargetTransform on the head bone; SetFaceTrackingState turns its rotation
        /// transfer on and off.
        /// </summary>
        private TransferTargetTransform _headTargetTransform;

        private void Start()
        {
            _charEntity = GetComponent<CharacterEntity>();
            _characterBlink = GetComponent<CharacterBlink>();
            _avatarReff = _avatar.GetComponent<AvatarReff>();
            _uLipSync = GetComponent<uLipSync.uLipSync>();
            _fullBodyBipedIK = GetComponent<FullBodyBipedIK>();
            // Takes the first TransferTargetTransform on the head bone. When SetupAvatar has
            // already run, that is the one it added with rotation transfer on.
            _headTargetTransform = transform.Find(_trackerData.headPath).transform.GetComponent<TransferTargetTransform>();

            // Searches the whole scene by name, preferring "Head IK" over "HeadIK"; _headIK stays
            // null if neither exists.
            GameObject targetHeadIK = GameObject.Find("Head IK") == null ? GameObject.Find("HeadIK") : GameObject.Find("Head IK");
            _headIK = targetHeadIK?.GetComponent<TransferTargetTransform>();
        }

        public void SetupAvatar(AvatarSkeleton targetSkeleton)
        {
            // Caps the application-wide frame rate, and does so even when the method then returns
            // early on missing tracker data.
            Application.targetFrameRate = 30;

            if (_trackerData == null)
            {
                Logger.LogError("_trackerData is null");
                return;
            }

            _avatar = GetComponent<Avatar>();

            // Any existing head IK object in the scene is destroyed immediately, so the one
            // created next is the only object found under either name.
            GameObject targetHeadIK = GameObject.Find("Head IK") == null ? GameObject.Find("HeadIK") : GameObject.Find("Head IK");
            Debug.Log("Head IK Default: " + targetHeadIK);
                
            if (targetHeadIK != null)
            {
                DestroyImmediate(targetHeadIK);
            }

            // The new object is parented here at zero local offset and paired with the head bone.
            // It is given the head as target with position transfer only, while the head gets a
            // TransferTargetTransform targeting it with rotation transfer only.
            _headIK = new GameObject("Head IK").AddComponent<TransferTargetTransform>();
            _headIK.transform.SetParent(this.transform);
            _headIK.transform.localPosition = Vector3.zero;

            GameObject head = transform.Find(_trackerData.headPath).gameObject;
            _headIK.SetTarget(head.transform);
            _headIK.SetTransferRot(false);
            _headIK.SetTransferPos(true);

            var headTransfer = head.AddComponent<TransferTargetTransform>();
            headTransfer.SetTarget(_headIK.transform);
            headTransfer.SetTransferRot(true);
            headTransfer.SetTransferPos(false);



            // Copies the bone list and lower-body setting from the source skeleton onto this
            // object's own AvatarSkeleton, which must exist.
            AvatarSkeleton newAvatarSkeleton = GetComponent<AvatarSkeleton>();
            newAvatarSkeleton.MapBoneList(targetSkeleton.GetBoneList);
            newAvatarSkeleton.SetDisableLowerBody(targetSkeleton.DisableLowerBody);

            // A BoneRelaxer is rebuilt only when the source has one; the local one is removed
            // first so the rebuilt copy replaces it.
            var boneRelaxer = targetSkeleton.GetComponent<BoneRelaxer>();

            if (boneRelaxer != null)
            {
                DestroyImmediate(GetComponent<BoneRelaxer>());
                InitBoneRelaxer(boneRelaxer);
            }

            // The source skeleton must also carry a CharacterTracker, whose renderer list supplies
            // the names to look up here.
            CopySkinnedMeshRenderers(targetSkeleton.GetComponent<CharacterTracker>().SkinnedMeshRenderers);
        }   

        /// <summary>
        /// Rebuilds the renderer list by name: for each source renderer, a child of this object
        /// with the same name is found through FindChildRecursive and its SkinnedMeshRenderer is
        /// added. The order follows the source list, which keeps the index pairing with
        /// blendshapeModelTrackings.
        /// </summary>
        private void CopySkinnedMeshRenderers(List<SkinnedMeshRenderer> sourceSkinnedMeshRenderers)
        {
            _skinnedMeshRenderers.Clear();

            for (int i = 0; i < sourceSkinnedMeshRenderers.Count; i++)
            {
                var skinnedMeshRenderer = MintzuWorks.Utilities.FindChildRecursive(this.transform, sourceSkinnedMeshRenderers[i].name).GetComponent<SkinnedMeshRenderer>();
            
                _skinnedMeshRenderers.Add(skinnedMeshRenderer);
            }
        }

        /// <summary>
        /// Builds a BoneRelaxer on this object whose twist solvers mirror the source's. Every
        /// transform, parent and child is re-resolved by name in this hierarchy, while weight,
        /// twist offset and crossfade are copied as they are, so both rigs must use the same bone
        /// names.
        /// </summary>
        private void InitBoneRelaxer(BoneRelaxer boneRelaxer)
        {
            BoneRelaxer newBoneRelaxer = this.gameObject.AddComponent<BoneRelaxer>();

            List<TwistSolver> newTwistSolvers = new List<TwistSolver>();
            for (int i = 0; i < boneRelaxer.twistSolvers.Length; i ++)
            {
                TwistSolver newTwistSolver = new TwistSolver();
                newTwistSolver.transform = MintzuWorks.Utilities.FindChildRecursive(this.transform, boneRelaxer.twistSolvers[i].transform.name);
                newTwistSolver.parent = MintzuWorks.Utilities.FindChildRecursive(this.transform, boneRelaxer.twistSolvers[i].parent.name);
                newTwistSolver.children = System.Array.ConvertAll(boneRelaxer.twistSolvers[i].children, child => MintzuWorks.Utilities.FindChildRecursive(this.transform, child.name));
                newTwistSolver.weight = boneRelaxer.twistSolvers[i].weight;
                newTwistSolver.twistAngleOffset = boneRelaxer.twistSolvers[i].twistAngleOffset;
                newTwistSolver.parentChildCrossfade = boneRelaxer.twistSolvers[i].parentChildCrossfade;

                newTwistSolvers.Add(newTwistSolver);
            }

            newBoneRelaxer.SetTwisters(newTwistSolvers.ToArray());
        }

        public void ToggleAnim()
        {
        }

        public void StopAnimation()
        {
            _charEntity.animancer.enabled = false;
        }

        public void EnableBodyTrackingBtn()
        {
            EnableBodyTracking().Forget();
        }
        /// <summary>
        /// Needs SetAvatarTrackerManager to have been called. Waits 0.1 seconds before touching
        /// components, then disables lip sync, applies tracker data and builds the tracking
        /// components in order. IsBodyTrackerEnabled becomes true only after every step has run.
        /// </summary>
        public async UniTask EnableBodyTracking()
        {
            bool tempToggleAnim = false;

            if (_isAnim)
            {
                ToggleAnim();
                tempToggleAnim = true;
            }

            await UniTask.WaitForSeconds(0.1f);

            _uLipSync.enabled = false;
            if (_charEntity.characterBlendshape != null)
            {
                _charEntity.characterBlendshape.SetLipsyncDisable(true);
            }

            // With useBlinker off, the component blinker is reset and disabled so it does not act
            // alongside tracked eye blinks. The Cubism search runs only when there is no
            // CharacterBlink and none has been cached yet.
            if (!_trackerData.useBlinker)
            {
                if (_characterBlink != null)
                {
                    _characterBlink.ResetBlink();
                    _characterBlink.enabled = false;
                }
                else if (_cubismAutoEyeBlinkInput == null)
                {
                    _cubismAutoEyeBlinkInput = FindAnyObjectByType<CubismAutoEyeBlinkInput>();
                    if (_cubismAutoEyeBlinkInput != null) _cubismAutoEyeBlinkInput.enabled = false;
                }
            }
            
            _avatarTrackerManager.LeftHandModifier.MinimumPoseBlend = _trackerData.minimumLeftHandPoseBlend;
            _avatarTrackerManager.RightHandModifier.MinimumPoseBlend = _trackerData.minimumRightHandPoseBlend;

            // Providers are given to the Avatar first; then the offset manager and hand posing are
            // set up, each gated by its own _trackerData flag, while face blendshape components
            // are always added.
            SetupAvatarReff();
            SetupAvatarOffsetManager();
            SetupBlendshapeForFaceTracking();
            SetupAvatarHandSolver();

            // _handIK is moved under _pivotBody before it is activated.
            if (_pivotBody != null)
                _handIK.transform.SetParent(_pivotBody.transform);

            if (_trackerData.useHandIK)
                _handIK.SetActive(true);

            if (tempToggleAnim)
            {
                ToggleAnim();
            }

            IsBodyTrackerEnabled = true;
        }

        /// <summary>
        /// Unlike EnableBodyTracking, this only toggles the object and ignores useHandIK; Unity's
        /// null check skips it when it is unassigned or destroyed.
        /// </summary>
        public void SetHandTracking(bool isActive)
        {
            if (_handIK) _handIK.SetActive(isActive);
        }

        /// <summary>
        /// Looks up the head effector on the AvatarReff head once and caches it. Each call re-binds
        /// it to the current FullBodyBipedIK and sets bend and CCD bone slots 0, 1 and 2 to spine2,
        /// spine3 and neck, so both arrays need at least three entries.
        /// </summary>
        private void EnableHeadEffector()
        {
            if (_fBBIKHeadEffector == null)
            {
                _avatarReff = _avatar.GetComponent<AvatarReff>();
                _fBBIKHeadEffector = _avatarReff.head.GetComponent<FBBIKHeadEffector>();
            }

            _fBBIKHeadEffector.ik = _fullBodyBipedIK;

            _fBBIKHeadEffector.enabled = true;
            _fBBIKHeadEffector.bendBones[0].transform = transform.Find(_trackerData.spine2Path).transform;
            _fBBIKHeadEffector.bendBones[1].transform = transform.Find(_trackerData.spine3Path).transform;
            _fBBIKHeadEffector.bendBones[2].transform = transform.Find(_trackerData.neckPath).transform;
            _fBBIKHeadEffector.CCDBones[0] = transform.Find(_trackerData.spine2Path).transform;
            _fBBIKHeadEffector.CCDBones[1] = transform.Find(_trackerData.spine3Path).transform;
            _fBBIKHeadEffector.CCDBones[2] = transform.Find(_trackerData.neckPath).transform;
        }

        /// <summary>
        /// Adds one BlendshapeForFaceTracking per model entry for Live2D, or per skinned mesh
        /// renderer otherwise. Each tracker data entry becomes a BlendshapeForTrackingData with
        /// zero starting weight, and the component is marked ready to track.
        /// </summary>
        private void SetupBlendshapeForFaceTracking()
        {
            if (_isLive2D)
            {
                // In the Live2D branch, every entry is bound to the first CubismModel found in the
                // scene and also gets its blendshape name taken from blendShapeNames at the
                // selected index.
                for (int i = 0; i < _trackerData.blendshapeModelTrackings.Length; i++)
                {
                    var cubismModel = FindAnyObjectByType<CubismModel>();
                    var blendshapeForFaceTracking = gameObject.AddComponent<BlendshapeForFaceTracking>();

                    blendshapeForFaceTracking.isLive2D = true;
                    blendshapeForFaceTracking.cubsismModel = cubismModel;

                    List<BlendshapeForTrackingData> blendshapeForTrackings = new List<BlendshapeForTrackingData>();

                    for (int j = 0; j < _trackerData.blendshapeModelTrackings[i].blendshapeForTrackingDatas.Count; j ++)
                    {
                        var data = _trackerData.blendshapeModelTrackings[i].blendshapeForTrackingDatas[j];

                        BlendshapeForTrackingData blendshapeForTracking = new BlendshapeForTrackingData()
                        {
                            template = data.template,
                            blendshapeIndex = data.selectedBlendShapeIndex,
                            isValueReverse = data.isReverseValue,
                            blendshapeName = data.blendShapeNames[data.selectedBlendShapeIndex],
                            maxWeight = data.maxWeight,
                            WeightMultiplier = data.weightMultiplier,
                            currentWeight = 0.0f
                        };
                        blendshapeForTrackings.Add(blendshapeForTracking);
                    }

                    blendshapeForFaceTracking.blendshapeForTracking = blendshapeForTrackings.ToArray();
                    blendshapeForFaceTracking.readyToTrack = true;
                }

                // Returning here skips the blink override, the caching of
                // _blendshapeForFaceTrackings and the hiding of RuntimeBlendshape, so
                // SetFaceTrackingState has to fill its list itself for Live2D rigs.
                return;
            }

            // Renderer i reads blendshapeModelTrackings[i], so there must be at least as many
            // entries as renderers. With two renderers, entries 0 and 1 are used and any later
            // entries are ignored.
            for (int i = 0; i < _skinnedMeshRenderers.Count; i++)
            {
                var blendshapeForFaceTracking = gameObject.AddComponent<BlendshapeForFaceTracking>();
                
                blendshapeForFaceTracking.isLive2D = false;
                blendshapeForFaceTracking.mesh = _skinnedMeshRenderers[i];

                List<BlendshapeForTrackingData> blendshapeForTrackings = new List<BlendshapeForTrackingData>();

                for (int j = 0; j < _trackerData.blendshapeModelTrackings[i].blendshapeForTrackingDatas.Count; j ++)
                {
                    var data = _trackerData.blendshapeModelTrackings[i].blendshapeForTrackingDatas[j];
                    BlendshapeForTrackingData blendshapeForTracking = new BlendshapeForTrackingData()
                    {
                        template = data.template,
                        blendshapeIndex = data.selectedBlendShapeIndex,
                        isValueReverse = data.isReverseValue,
                        maxWeight = data.maxWeight,
                        WeightMultiplier = data.weightMultiplier,
                        currentWeight = 0.0f
                    };
                    blendshapeForTrackings.Add(blendshapeForTracking);
                }

                blendshapeForFaceTracking.blendshapeForTracking = blendshapeForTrackings.ToArray();
                blendshapeForFaceTracking.readyToTrack = true;
            }

            // Collects the components from this object and its children, including any added
            // earlier, before the blink pass.
            _blendshapeForFaceTrackings = GetComponentsInChildren<BlendshapeForFaceTracking>();

            foreach(var blendshapeTrackingData in _blendshapeForFaceTrackings)
            {
                for (int k = 0; k < blendshapeTrackingData.blendshapeForTracking.Length; k++)
                {
                    ref BlendshapeForTrackingData blendshapeForTracking = ref blendshapeTrackingData.blendshapeForTracking[k];
                    // Eye blink entries keep their multiplier when useBlinker is on and are given
                    // a multiplier of -1 when it is off.
                    if (blendshapeForTracking.template == BlendshapeAnimator.BlendShapeARKit.EyeBlinkRight || blendshapeForTracking.template == BlendshapeAnimator.BlendShapeARKit.EyeBlinkLeft)
                    {
                        blendshapeForTracking.WeightMultiplier = _trackerData.useBlinker ? blendshapeForTracking.WeightMultiplier : -1;
                    }
                }
            }

            {
                // A child named RuntimeBlendshape, if present, is deactivated once the tracking
                // components are in place.
                var runtimeBlendshape = transform.Find("RuntimeBlendshape");
                if (runtimeBlendshape != null)
                {
                    runtimeBlendshape.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Gives the Avatar the tracker manager's pose provider, and its hand providers only when
        /// useHandTracker is set; otherwise the hands receive null.
        /// </summary>
        private void SetupAvatarReff()
        {
            if (_trackerData.useHandTracker)
            {
                _avatar.SetAvatarProvider(_avatarTrackerManager.PoseProvider, _avatarTrackerManager.RightHandProvider, _avatarTrackerManager.LeftHandProvider);
            }
            else
            {
               _avatar.SetAvatarProvider(_avatarTrackerManager.PoseProvider, null, null);
            }
        }

        /// <summary>
        /// Replaces any FullBodyBipedIK with a fresh one wired from tracker data paths. It is
        /// reinitialised with arm pull, reach and mapping weights at zero and left disabled, then
        /// handed to the head effector.
        /// </summary>
        private void SetupAvatarBodyIK()
        {
            if (GetComponent<FullBodyBipedIK>() != null)
            {
                DestroyImmediate(GetComponent<FullBodyBipedIK>());
            }

            _fullBodyBipedIK = gameObject.AddComponent<FullBodyBipedIK>();
            _fullBodyBipedIK.references.root = transform.Find(_trackerData.rootPath).transform;
            _fullBodyBipedIK.references.pelvis = transform.Find(_trackerData.rootNodePath).transform;
            _fullBodyBipedIK.references.leftThigh = transform.Find(_trackerData.thighLeftPath).transform;
            _fullBodyBipedIK.references.rightThigh = transform.Find(_trackerData.thighRightPath).transform;
            _fullBodyBipedIK.references.leftCalf = transform.Find(_trackerData.kneeLeftPath).transform;
            _fullBodyBipedIK.references.rightCalf = transform.Find(_trackerData.kneeRightPath).transform;
            _fullBodyBipedIK.references.leftFoot = transform.Find(_trackerData.ankleLeftPath).transform;
            _fullBodyBipedIK.references.rightFoot = transform.Find(_trackerData.ankleRightPath).transform;


            // Tracker data whose asset name contains "PP" or "LP" maps the upper arms to clavicle
            // paths; any other name uses the shoulder paths.
            string targetLeftShoulderPath = _trackerData.name.Contains("PP") || _trackerData.name.Contains("LP") ?
                                                _trackerData.clavLeftPath : _trackerData.shoulderLeftPath;
            string targetRightShoulderPath = _trackerData.name.Contains("PP") || _trackerData.name.Contains("LP") ?
                                                _trackerData.clavRightPath : _trackerData.shoulderRightPath;

            _fullBodyBipedIK.references.leftUpperArm = transform.Find(targetLeftShoulderPath).transform;
            _fullBodyBipedIK.references.rightUpperArm = transform.Find(targetRightShoulderPath).transform;
            _fullBodyBipedIK.references.leftForearm = transform.Find(_trackerData.elbowLeftPath).transform;
            _fullBodyBipedIK.references.rightForearm = transform.Find(_trackerData.elbowRightPath).transform;
            _fullBodyBipedIK.references.leftHand = transform.Find(_trackerData.wristLeftPath).transform;
            _fullBodyBipedIK.references.rightHand = transform.Find(_trackerData.wristRightPath).transform;
            _fullBodyBipedIK.references.head = transform.Find(_trackerData.headPath).transform;
            _fullBodyBipedIK.references.spine = new Transform[2] { transform.Find(_trackerData.spine2Path).transform, transform.Find(_trackerData.spine3Path).transform };
            // Spine gets spine2 and spine3, and spine2 is also the solver root node; Reinitiate
            // runs after all references are set so the solver is built from them.
            _fullBodyBipedIK.solver.rootNode = transform.Find(_trackerData.spine2Path).transform;

            _fullBodyBipedIK.Reinitiate();
            _fullBodyBipedIK.solver.leftArmChain.pull = 0.0f;
            _fullBodyBipedIK.solver.leftArmChain.reach = 0.0f;
            _fullBodyBipedIK.solver.leftArmMapping.weight = 0.0f;
            _fullBodyBipedIK.solver.rightArmChain.pull = 0.0f;
            _fullBodyBipedIK.solver.rightArmChain.reach = 0.0f;
            _fullBodyBipedIK.solver.rightArmMapping.weight = 0.0f;
            _fullBodyBipedIK.enabled = false;

            EnableHeadEffector();
        }

        /// <summary>
        /// Does nothing when useOffsetData is off. Otherwise it reuses an existing
        /// AvatarOffsetManager or adds one, then initialises it with the offset data and the
        /// AvatarReff cached in Start.
        /// </summary>
        private void SetupAvatarOffsetManager()
        {
            if (!_trackerData.useOffsetData) return;

            _avatarOffsetManager = GetComponent<AvatarOffsetManager>();

            if (_avatarOffsetManager == null)
                _avatarOffsetManager = gameObject.AddComponent<AvatarOffsetManager>();

            _avatarOffsetManager.Init(_trackerData.characterOffsetData, _avatarReff);
        }

        /// <summary>
        /// When useHandPoser is on, adds an AvatarHandSolver on every call and gives it the right
        /// and left hand puppets, in that order.
        /// </summary>
        private void SetupAvatarHandSolver()
        {
            if (!_trackerData.useHandPoser) return;

            _avatarHandSolver = gameObject.AddComponent<AvatarHandSolver>();
            _avatarHandSolver.SetHandPuppet(_avatarTrackerManager.RightHandPuppet, _avatarTrackerManager.LeftHandPuppet);
        }

        internal void SetAvatarTrackerManager(AvatarTrackerManager avatarTrackerManager)
        {
            _avatarTrackerManager = avatarTrackerManager;
        }

        internal MPUCameraSettings GetCameraSetting()
        {
            Debug.Log(_avatarTrackerManager.cameraSettings);
            return _avatarTrackerManager.cameraSettings;
        }

        /// <summary>
        /// Sets readyToTrack on every face tracking component and resets its blendshapes, then
        /// matches head rotation transfer to the same state. Components are re-fetched from this
        /// object when the cache is empty, as after Live2D setup.
        /// </summary>
        internal void SetFaceTrackingState(bool isActive)
        {
            if (!IsBodyTrackerEnabled)
            {
                return;
            }

            if (_blendshapeForFaceTrackings == null || _blendshapeForFaceTrackings.Length == 0)
            {
                _blendshapeForFaceTrackings = GetComponents<BlendshapeForFaceTracking>();
            }

            foreach (var blendshapeForFaceTracking in _blendshapeForFaceTrackings)
            {
                blendshapeForFaceTracking.readyToTrack = isActive;

                blendshapeForFaceTracking.ResetBlendshape();
            }

            _headTargetTransform.SetTransferRot(isActive);
        }
    }
}
