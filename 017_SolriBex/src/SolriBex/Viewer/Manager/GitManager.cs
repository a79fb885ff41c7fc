/*
 * Writes a Git pre-push hook, chosen by the user's access level, into the repository that contains
 * the Unity project. Init must run first: it sets the hooks path from the parent of the Assets
 * folder and fills the per-role restriction list. UpdateGitHooks then looks up the role and writes
 * a bash script that rejects pushes from listed branches, writes one that rejects every push for
 * Guest, or deletes the hook when the role has no entry. GetCurrentBranch reads the branch name
 * straight from the HEAD file without running git.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SolriBex.DataManagement.Enum;
using SolriBex.Viewer.Manager;
using UnityEngine;

namespace SolriBex.Viewer.Manager
{
    public class GitManager : MonoBehaviour
    { 
       List<UserBranchRestrictions> userRestrictions = new List<UserBranchRestrictions>();
  /// <summary>
  /// The artist roles, ART_DIRECTOR and QA are blocked on develop as well as on the two branches
  /// that Developer is blocked on.
  /// </summary>
  string[] ART_PROD_BRANCH_RESTRICTION = new string[] {
            "develop",
            "art/validation-1",
            "qa/qa-main-1"
        };
        string[] DEV_PROD_BRANCH_RESTRICTION = new string[] {
            "art/validation-1",
            "qa/qa-main-1"
        };


        string gitHooksPath;

        public void Init()
        {
            gitHooksPath = Path.Combine(Directory.GetParent(Application.dataPath).FullName, ".git", "hooks");

            // Guest's null list is never read, because UpdateGitHooks gives Guest the blocking
            // hook instead of a generated one. Calling Init twice appends duplicate entries, but
            // Find returns the first one, so the outcome is unchanged.
            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.Guest,
                BlockedBranches = null
            });

            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.NFT_ARTIST,
                BlockedBranches = ART_PROD_BRANCH_RESTRICTION
            });
            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.MATH_ARTIST,
                BlockedBranches = ART_PROD_BRANCH_RESTRICTION
            });

            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.EVENT_ARTIST,
                BlockedBranches = ART_PROD_BRANCH_RESTRICTION
            });
            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.GLOBAL_ARTIST,
                BlockedBranches = ART_PROD_BRANCH_RESTRICTION
            });
            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.SOC_MEDIA_ARTIST,
                BlockedBranches = ART_PROD_BRANCH_RESTRICTION
            });
            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.FBX_ARTIST,
                BlockedBranches = ART_PROD_BRANCH_RESTRICTION
            });
            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.ART_DIRECTOR,
                BlockedBranches = ART_PROD_BRANCH_RESTRICTION
            });
            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.QA,
                BlockedBranches = ART_PROD_BRANCH_RESTRICTION
            });

            userRestrictions.Add(new UserBranchRestrictions
            {
                UserAccess = UserAccess.Developer,
                BlockedBranches = DEV_PROD_BRANCH_RESTRICTION
            });
        }

        public static string GetBranchName()
        {
            return null;
        }

        /// <summary>
        /// Expects the .git directory itself. When HEAD contains "ref: refs/heads/feature/x", this
        /// returns "feature/x". A detached HEAD that holds a commit hash comes back as "Detached
        /// HEAD state: " followed by that hash, not as null.
        /// </summary>
        public static string GetCurrentBranch(string gitDir)
        {
            if (!Directory.Exists(gitDir))
            {
                UnityEngine.Debug.LogError($"GetCurrentGitBranch({gitDir}): Directory no found.");
                return null;
            }

            string headPath = Path.Combine(gitDir, "HEAD");

            if (!File.Exists(headPath))
            {
                UnityEngine.Debug.LogError($"GetCurrentGitBranch({gitDir}): No Git repository found");
                return null;
            }

            string headContent = File.ReadAllText(headPath).Trim();

            if (!headContent.StartsWith("ref: refs/heads/"))
            {
                return $"Detached HEAD state: {headContent}";
            }

            return headContent.Substring("ref: refs/heads/".Length);
        }
        public void UpdateGitHooks(UserAccess userAccess)
        {
            UnityEngine.Debug.Log("prePushPath = "+gitHooksPath+";");
            string hookPath = Path.Combine(gitHooksPath, "pre-push");

            var restriction = userRestrictions.Find(p => p.UserAccess == userAccess);
            // A role without an entry gets no hook at all, and any hook left from an earlier login
            // is removed.
            if (restriction == null)
            {
                UnityEngine.Debug.Log("No git restriction found for: "+userAccess.ToString()+";");
                if (File.Exists(hookPath))
                {
                    File.Delete(hookPath);
                }
                return;
            }

            // Generate new hook script
            string scriptContent = userAccess == UserAccess.Guest ?
        SetupBlockingHook() : GenerateHookScript(userAccess, restriction.BlockedBranches);

            // Overwrites any existing pre-push hook.
            File.WriteAllText(hookPath, scriptContent);

            // Make the script executable on Unix-based systems
            if (Application.platform != RuntimePlatform.WindowsEditor)
            {
                // The path is wrapped in quotes, with embedded quotes escaped, so a path with
                // spaces reaches chmod as one argument. The process is started without waiting for
                // it to finish.
                Process.Start("chmod", "+x \"" + hookPath.Replace("\"", "\\\"") + "\"");
            }
        }

        private string GenerateHookScript(UserAccess userAccess, string[] blockedBranches)
        {
            UnityEngine.Debug.Log($"####### GIT : {userAccess} #######");
            // Branch names are joined with spaces into a bash array literal, so { "develop",
            // "qa/qa-main-1" } becomes "develop qa/qa-main-1".
            string blockedBranchesString = string.Join(" ", blockedBranches);
            // The comparison uses the branch checked out locally, as reported by git symbolic-ref,
            // and a non-zero exit makes Git abort the push. Doubled quotes and doubled braces are
            // how the verbatim interpolated string writes a literal " and { into the script.
            return $@"#!/bin/bash

# Get the current branch name
current_branch=$(git symbolic-ref --short HEAD)

# List of blocked branches for user {userAccess}
blocked_branches=({blockedBranchesString})

# Check if current branch is blocked
for branch in ""${{blocked_branches[@]}}""; do
    if [[ ""$current_branch"" == ""$branch"" ]]; then
        echo ""ERROR: User {userAccess} is not authorized to push to $current_branch""
        echo ""This branch is restricted. Please contact your administrator if you need access.""
        exit 1
    fi
done

# Allow the push if branch is not blocked
exit 0";
        }

        private string SetupBlockingHook()
        {
            UnityEngine.Debug.Log($"####### GIT : Access blocked #######");
            return @"#!/bin/bash

echo ""ERROR: Guest user detected from Unity Viewer. Login before to commit.""
exit 1";
        }

        public class UserBranchRestrictions
        {
            public UserAccess UserAccess;
            public string[] BlockedBranches;
        }
    }
}
