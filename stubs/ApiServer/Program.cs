// Stand-in for the ERP back end: program entry.
ApiServer.ApiHost.Create(args).Run();
