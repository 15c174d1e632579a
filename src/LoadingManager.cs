using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Helpers {
    /// <summary>
    /// Extension on Array; true for both null and zero length.
    /// </summary>
    public static bool IsNullOrEmpty(this Array array) {
        return (array == null || array.Length == 0);
    }
}

/// <summary>
/// This class makes loadscreens a breeze!
/// Separate loading parts into objects that in their constructor declares objects they provide, and objects they require.
/// It constructs a tree of objects, running independent jobs side by side as coroutines.
/// </summary>
public class LoadingManager : BRIBERO.Singleton<LoadingManager>
{
    /*! @fn		AddJob(LoadingJob jobFixture)
        @brief	Create a job, and add  it into the pool. Please decorate the object with LoadingJobAttribute.
        @param	jobFixture	the object containing all the logic for this job.
        */
    public void AddJob<T>(T jobFixture) where T : LoadingJob
    {
        string provides = null;
        string requires = null;
        string name = null;

        // Get attributes from the object.
        System.Attribute[] attrs = System.Attribute.GetCustomAttributes(jobFixture.GetType());
        // If several LoadingJobAttributes are present the last one wins; with none, name, provides
        // and requires stay null.
        foreach (System.Attribute attr in attrs) {
            LoadingJobAttribute jobAttribute = attr as LoadingJobAttribute;
            if (jobAttribute != null) {
                provides = jobAttribute.Provides;
                requires = jobAttribute.Requires;
                name = jobAttribute.Name;
            }
        }

        // Create jobholder from attributes.
        LoadingJobHolder temp = new LoadingJobHolder(name, provides, requires, jobFixture);
        AddJob(temp);
    }

    /*! @fn		AddJob(LoadingJobHolder job)
        @brief	Create a job, and add it into the pool. Alternative method for use of AddJob's. More details on AddJob.
        @param	job	the object containing all the logic for this job.
        */
    public void AddJob(LoadingJobHolder job) {
        RunningJob newJob = new RunningJob {job = job, done = false};
        m_jobs.Add(newJob);
        // The dependency tree is rebuilt on the next Load, not here.
        m_treeDirty = true;
    }

    /*! @fn		UpdateTree()
    @brief	Go through all the jobs and update the tree.
    */
    private void UpdateTree() {
        // First reset all connections
        foreach (RunningJob job in m_jobs) {
            // Links are rebuilt from scratch so repeated updates never duplicate them.
            job.m_dependencyOf.Clear();
            job.m_requires.Clear();
        }

        // Then recreate the tree.
        foreach (RunningJob job in m_jobs) {
            string[] req = job.job.Requirements;
            if (!Helpers.IsNullOrEmpty(req)) {
                foreach (string requirement in req) {
                    foreach (RunningJob providingJob in m_jobs) {
                        // A requirement no job provides is silently dropped, so the job may start
                        // without it.
                        if (providingJob.job.DoesProvide(requirement)) {
                            // add our requirements.
                            job.m_requires.Add(providingJob);
                            // add providers link to dependencies.
                            providingJob.m_dependencyOf.Add(job);
                        }
                    }
                }
            }
        }

        // Finally add all jobs without requirements to the active job list.
        foreach (RunningJob job in m_jobs) {
            // Jobs whose requirements are all done, or that have none, are queued; Contains avoids
            // queuing twice.
            if (job.Waiting) {
                bool allDone = job.m_requires.Count(x => !x.done) == 0;

                if (allDone && !m_pendingJobs.Contains(job))
                    m_pendingJobs.Add(job);

            }
        }

        m_treeDirty = false;
    }

    /*! @fn		ProcessJob(jobFixture)
    @brief	Run the outlined function, add jobs dependent on this to new job queue.
    @param	jobFixture	the object containing all the logic for this job.
    */
    private IEnumerator ProcessJob(RunningJob job, JobStatus status)
    {
        float startTime = Time.realtimeSinceStartup;
		status.JobStart(job.job.Name, startTime);

        yield return job.job.Run(status);

        // done is set before dependents are checked, so a dependent whose last requirement is this
        // job sees it as finished.
        job.done = true;
        job.inProgress = null;

        float endTime = Time.realtimeSinceStartup;
		status.JobEnd(job.job.Name, startTime, endTime);

        job.duration = (endTime - startTime);

        // Check if we can start any dependent jobs
        foreach (RunningJob dependent in job.m_dependencyOf) {
            bool allDone = true;
            foreach (RunningJob dependency in dependent.m_requires) {
                if (!dependency.done) {
                    allDone = false;
                    break;
                }
            }
            if (allDone) {
                // Staged in a separate list because LoadAll may be iterating m_pendingJobs at this
                // moment.
                m_newPendingJobs.Add(dependent);
                m_newPendingJobAdded = true;
            }
        }
		yield return null;
    }

    /*! @fn		LoadAll()
    @brief	Start coroutines and manage our current loading jobs.
    */
    private IEnumerator LoadAll(MonoBehaviour owner, JobStatus status) {
        float startTime = Time.realtimeSinceStartup;
		status.JobStart("LoadingManager", startTime);
        // Loops until every job is done; a job that never becomes pending, such as one in a
        // requirement cycle, keeps this loop alive forever.
        while (m_jobs.Count(x => !x.done) > 0) {
            int jobsStarted = 0;

            // Start coroutines for pending jobs
            foreach (RunningJob job in m_pendingJobs) {
                // inProgress is set before the coroutine's first yield, so a job is started only
                // once.
                if (job.inProgress == null && !job.done) {
                    jobsStarted++;
                    job.inProgress = owner.StartCoroutine(ProcessJob(job, status));
                }
            }

            // Done jobs are pruned before newly unlocked ones are merged, so the merge cannot
            // remove them.
            m_pendingJobs.RemoveAll(x => x.done == true);

            // Add jobs finished since last 'DoneJobs'
            foreach (RunningJob pending in m_newPendingJobs) {
                m_pendingJobs.Add(pending);
            }
            m_newPendingJobs.Clear();

            // Step to next full frame before checking again.
            yield return new WaitForFixedUpdate();
        }
		status.JobEnd("LoadingManager", startTime, Time.realtimeSinceStartup);
		yield return null;
    }

    /*! @fn		Load(MonoBehaviour owner)
    @brief	Starts loading all the added objects specified in the declarations.
    @param	owner	an mono object which can run down our loading script.
    */
    public void Load(MonoBehaviour owner, JobStatus status)
    {
        // If owner is null, we'll use the active class to run things from.
        if (owner == null) {
            // Coroutines run on the owner, so disabling or destroying it stops loading.
            owner = this;
        }

        if (m_treeDirty) {
            UpdateTree();
        }


		owner.StartCoroutine(LoadAll(owner, status));
    }

    //
    //  Generic Accessors for Public Use
    //
    public List<RunningJob> Jobs
    {
        get { return m_jobs; }
    }

    public class RunningJob {
        public LoadingJobHolder job;
        public List<RunningJob> m_requires = new List<RunningJob>();
        public List<RunningJob> m_dependencyOf = new List<RunningJob>();
        public bool done;
        public Coroutine inProgress;
        public float duration;

        /*! @fn		Waiting()
        @brief	Meta state of the job.
        */
        public bool Waiting {
            // Not yet started and not finished.
            get { return !done && inProgress == null; }
        }

        /*! @fn		InProgress()
        @brief	Meta state of the job.
        */
        public bool InProgress {
            get { return inProgress != null; }
        }

        /*! @fn		Done()
        @brief	Meta state of the job.
        */
        public bool Done {
            // Finished and with no coroutine handle left.
            get { return done && inProgress == null; }
        }
    }
    
    //
    // Member Variables
    //
    private List<RunningJob> m_jobs = new List<RunningJob>();
    private List<RunningJob> m_pendingJobs = new List<RunningJob>();
    private List<RunningJob> m_newPendingJobs = new List<RunningJob>();
    private bool m_newPendingJobAdded = false;
    private bool m_treeDirty = false;
}
