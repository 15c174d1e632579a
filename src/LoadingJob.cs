/*
 * Loading job whose Run takes a JobStatus and returns an IEnumerator, coroutine-style.
 */
using System.Collections;
using System.Collections.Generic;

public interface LoadingJob
{
    IEnumerator Run(JobStatus jobStatus);
}
