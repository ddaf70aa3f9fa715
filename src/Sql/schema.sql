CREATE TABLE utl_cubes_etl_dates (
    project_name VARCHAR2(100),
    cube_name VARCHAR2(100)
);

CREATE TABLE utl_access_log (
    action VARCHAR2(20),
    createddate DATE,
    createdby VARCHAR2(100),
    account VARCHAR2(100),
    tabnum VARCHAR2(20),
    id_org_struct NUMBER(10),
    sitegroup VARCHAR2(100),
    sitename VARCHAR2(100),
    id_group NUMBER(10),
    username VARCHAR2(100),
    sitegroup2 VARCHAR2(100)
);
