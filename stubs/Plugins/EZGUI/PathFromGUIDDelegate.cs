// Stand-in for the EZ GUI plug-in: PathFromGUIDDelegate, the editor's asset GUID to path look-up.
public delegate string PathFromGUIDDelegate(string guid);
