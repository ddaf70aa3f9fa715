INSERT INTO utl_access_log (action, createddate, createdby, account, tabnum, id_org_struct, sitegroup, sitename, id_group, username, sitegroup2)
VALUES (:action, :createddate, :createdby, :account, :tabnum, :id_org_struct, :sitegroup, :sitename, :id_group, :username, :sitegroup2)
